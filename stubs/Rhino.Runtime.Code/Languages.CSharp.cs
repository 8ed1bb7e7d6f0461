// Stand-in for the host's code runtime (Rhino.Runtime.Code.Languages): C# scripts, compiled by
// Roslyn's scripting API once and cached until the code's cache is expired.
using System.Reflection;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using Microsoft.CodeAnalysis.Scripting;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Text;
using Diagnostic = Rhino.Runtime.Code.Diagnostics.Diagnostic;
using DiagnosticSeverity = Rhino.Runtime.Code.Diagnostics.DiagnosticSeverity;

namespace Rhino.Runtime.Code.Languages;

internal sealed class CSharpLanguage : ScriptLanguage
{
    private static readonly string[] s_imports = { "System", "System.IO", "System.Linq", "System.Text", "System.Collections.Generic", "System.Threading.Tasks" };

    private readonly CSharpRuntime _runtime = new();

    public CSharpLanguage()
        : base(new LanguageIdentity("csharp", "C#", new Version(14, 0)),
               new LanguageCapabilities { EditorKind = EditorKind.Native, CanExecute = true, CanDiagnose = true, CanFormat = true },
               "//",
               NuGetEnvirons.User,
               new StorageExtensionFilter("C# Scripts", "cs"))
    {
    }

    public override LanguageRuntime Runtime => _runtime;

    /// <summary>
    /// Roslyn's whitespace formatting of the script, indented with four spaces or with tabs.
    /// </summary>
    protected override string FormatText(string text, FormatOptions options)
    {
        var tree = Microsoft.CodeAnalysis.CSharp.CSharpSyntaxTree.ParseText(text ?? string.Empty,
            new Microsoft.CodeAnalysis.CSharp.CSharpParseOptions(kind: Microsoft.CodeAnalysis.SourceCodeKind.Script));
        var indent = options?.IndentWithSpaces == false ? "\t" : "    ";
        return Microsoft.CodeAnalysis.SyntaxNodeExtensions.NormalizeWhitespace(tree.GetRoot(), indent, "\n").ToFullString() + "\n";
    }

    protected override string DefaultText => "// #! csharp\n\nConsole.WriteLine(\"Hello from C#\");\n";

    /// <summary>
    /// Warms the compiler up, so the first run does not pay for loading it.
    /// </summary>
    protected override void Load() => CSharpScript.Create("1", ScriptOptions.Default).Compile();

    internal override async Task ExecuteAsync(Code code, RunContext context)
    {
        var script = Compile(code);
        var path = PathOf(code);
        using var output = new StreamWriter(context.OutputStream ?? Stream.Null, new UTF8Encoding(false), 1024, true) { AutoFlush = true };
        using var error = new StreamWriter(context.ErrorStream ?? Stream.Null, new UTF8Encoding(false), 1024, true) { AutoFlush = true };
        using (ConsoleRouter.Route(output, error))
        {
            try
            {
                await script.RunAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                var line = new System.Diagnostics.StackTrace(ex, true).GetFrames()
                                 .Where(f => f.GetFileName() == path && f.GetFileLineNumber() > 0)
                                 .Select(f => f.GetFileLineNumber())
                                 .FirstOrDefault();
                throw new ExecuteException($"{ex.GetType().Name}: {ex.Message}", line > 0 ? new TextPosition(line, 1) : TextPosition.None, ex);
            }
        }
    }

    /// <summary>
    /// The compiler's errors and warnings for the text, without emitting it.
    /// </summary>
    internal override void DiagnoseText(Code code)
    {
        var text = code.Text.ToString();
        if (text.Length == 0)
            return;
        var missing = new List<Diagnostic>();
        var options = ScriptOptions.Default.WithReferences(References(code, missing)).WithImports(s_imports).WithFilePath(PathOf(code));
        var diagnostics = CSharpScript.Create(text, options).GetCompilation().GetDiagnostics().Select(d => Convert(code, d)).Where(d => d is not null);
        code.Diagnostics.Set(missing.Concat(diagnostics).ToArray());
    }

    /// <summary>
    /// The code's compiled script: from its cache when the text and the runtime did not change.
    /// </summary>
    private Script<object> Compile(Code code)
    {
        var text = code.Text.ToString();
        if (code.ExecCache is CompiledScript cached && cached.Text == text && cached.Generation == _runtime.Generation)
            return cached.Script;

        RhinoCode.Logger.Info($"Compiling {code.Title}");
        var path = PathOf(code);
        var missing = new List<Diagnostic>();
        var options = ScriptOptions.Default
            .WithReferences(References(code, missing))
            .WithImports(s_imports)
            .WithFilePath(path)
            .WithFileEncoding(Encoding.UTF8)
            .WithEmitDebugInformation(true);
        var script = CSharpScript.Create(text, options);
        var diagnostics = script.Compile().Select(d => Convert(code, d)).Where(d => d is not null);
        Diagnose(code, missing.Concat(diagnostics).ToArray());
        code.ExecCache = new CompiledScript(text, _runtime.Generation, script);
        return script;
    }

    /// <summary>
    /// The platform's references, the assemblies the header names by path and the assemblies of
    /// the header's packages in the code's environment.
    /// </summary>
    private static IEnumerable<MetadataReference> References(Code code, List<Diagnostic> missing)
    {
        var paths = RhinoCode.Platforms.SelectMany(p => p.References).Select(r => r.Path).ToList();
        var location = code.Environ?.Location;
        foreach (var spec in code.Text.GetPackageSpecs())
        {
            if (spec.IsAssemblyPath)
                paths.Add(spec.Id);
            else if (location is not null && File.Exists(Path.Combine(location, spec.Id + ".dll")))
                paths.Add(Path.Combine(location, spec.Id + ".dll"));
            else if (location is not null && Directory.Exists(Path.Combine(location, spec.Id)))
                paths.AddRange(Directory.GetFiles(Path.Combine(location, spec.Id), "*.dll", SearchOption.AllDirectories));
            else
                missing.Add(new Diagnostic("RC0001", $"Package \"{spec}\" is not installed", DiagnosticSeverity.Warning, ReferenceOf(code, TextPosition.None)));
        }
        foreach (var path in paths.Distinct())
        {
            if (File.Exists(path))
                yield return MetadataReference.CreateFromFile(path);
            else
                missing.Add(new Diagnostic("RC0002", $"Assembly not found: {path}", DiagnosticSeverity.Error, ReferenceOf(code, TextPosition.None)));
        }
    }

    private static Diagnostic Convert(Code code, Microsoft.CodeAnalysis.Diagnostic d)
    {
        var severity = d.Severity switch
        {
            Microsoft.CodeAnalysis.DiagnosticSeverity.Error => DiagnosticSeverity.Error,
            Microsoft.CodeAnalysis.DiagnosticSeverity.Warning => DiagnosticSeverity.Warning,
            Microsoft.CodeAnalysis.DiagnosticSeverity.Info => DiagnosticSeverity.Info,
            _ => DiagnosticSeverity.Hidden,
        };
        if (severity == DiagnosticSeverity.Hidden)
            return null;
        var start = d.Location.GetLineSpan().StartLinePosition;
        return new Diagnostic(d.Id, d.GetMessage(), severity, ReferenceOf(code, new TextPosition(start.Line + 1, start.Character + 1)));
    }

    private sealed record CompiledScript(string Text, int Generation, Script<object> Script);

    private sealed class CSharpRuntime : LanguageRuntime
    {
        private int _generation;

        public int Generation => _generation;

        /// <summary>
        /// The in-memory assemblies of the compiled scripts (Roslyn names them "ℛ*...").
        /// </summary>
        public override IEnumerable<Assembly> GetGeneratedAssemblies() =>
            AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetName().Name?.StartsWith("ℛ*", StringComparison.Ordinal) == true).ToArray();

        /// <summary>
        /// Drops every compiled script: the next run of each code compiles again.
        /// </summary>
        public override void Reset() => Interlocked.Increment(ref _generation);

        public override void Reload() => Reset();
    }
}

/// <summary>
/// Sends what a script writes to the console to its run's writers: Console.Out and Console.Error
/// are replaced once by writers that follow the current run (an async-local), and otherwise write
/// where the console wrote before.
/// </summary>
internal static class ConsoleRouter
{
    private static readonly AsyncLocal<TextWriter[]> s_current = new();
    private static readonly object s_lock = new();
    private static TextWriter s_out;
    private static TextWriter s_error;

    public static IDisposable Route(TextWriter output, TextWriter error)
    {
        lock (s_lock)
        {
            // Console wraps the writers it is given, so the installed ones are remembered.
            if (!ReferenceEquals(Console.Out, s_out))
            {
                Console.SetOut(new RoutedWriter(0, Console.Out));
                s_out = Console.Out;
            }
            if (!ReferenceEquals(Console.Error, s_error))
            {
                Console.SetError(new RoutedWriter(1, Console.Error));
                s_error = Console.Error;
            }
        }
        var previous = s_current.Value;
        s_current.Value = new[] { output, error };
        return new Restore(previous);
    }

    private sealed class Restore : IDisposable
    {
        private readonly TextWriter[] _previous;

        public Restore(TextWriter[] previous) => _previous = previous;

        public void Dispose() => s_current.Value = _previous;
    }

    private sealed class RoutedWriter : TextWriter
    {
        private readonly int _index;
        private readonly TextWriter _fallback;

        public RoutedWriter(int index, TextWriter fallback)
        {
            _index = index;
            _fallback = fallback;
        }

        private TextWriter Target => s_current.Value?[_index] ?? _fallback;

        public override Encoding Encoding => Target.Encoding;
        public override void Write(char value) => Target.Write(value);
        public override void Write(string value) => Target.Write(value);
        public override void Write(char[] buffer, int index, int count) => Target.Write(buffer, index, count);
        public override void WriteLine(string value) => Target.WriteLine(value);
        public override void WriteLine() => Target.WriteLine();
        public override void Flush() => Target.Flush();
    }
}
