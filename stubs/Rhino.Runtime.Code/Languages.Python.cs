// Stand-in for the host's code runtime (Rhino.Runtime.Code.Languages): Python 3 and IronPython 2,
// both run by the IronPython engine (package IronPython 3.4).
using System.Reflection;
using System.Text;
using IronPython.Runtime.Exceptions;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Languages;

/// <summary>
/// A Python language: one IronPython engine, which runs one script at a time.
/// </summary>
internal sealed class PythonLanguage : ScriptLanguage
{
    private static readonly Encoding s_utf8 = new UTF8Encoding(false);
    private readonly object _runLock = new();
    private readonly PythonRuntime _runtime;
    private ScriptEngine _engine;
    private string[] _basePaths = Array.Empty<string>();

    private PythonLanguage(LanguageIdentity id, string folder)
        : base(id,
               new LanguageCapabilities { EditorKind = EditorKind.Native, CanExecute = true, CanDebug = true, CanDiagnose = true, CanTrace = true },
               "#",
               new FolderEnvirons(folder, () => RootOf(folder)),
               new StorageExtensionFilter($"{id.Name} Scripts", "py"))
    {
        _runtime = new PythonRuntime(this);
    }

    public static PythonLanguage CreatePython3() => new(new LanguageIdentity("python", "Python", new Version(3, 4)), "python3");

    public static PythonLanguage CreateIronPython2() => new(new LanguageIdentity("ironpython", "IronPython", new Version(2, 7)), "ironpython2");

    public override LanguageRuntime Runtime => _runtime;

    protected override string DefaultText => $"#! {Id.Taxon.Family}{Id.Version.Major}\n\nprint(\"Hello from {Id.Name}\")\n";

    protected override void Load() => CreateEngine();

    private void CreateEngine()
    {
        var engine = IronPython.Hosting.Python.CreateEngine();
        lock (_runLock)
        {
            _engine = engine;
            _basePaths = engine.GetSearchPaths().ToArray();
        }
    }

    internal override Task ExecuteAsync(Code code, RunContext context)
    {
        lock (_runLock)
        {
            if (_engine is null)
                CreateEngine();
            Execute(_engine, code, context);
        }
        return Task.CompletedTask;
    }

    private void Execute(ScriptEngine engine, Code code, RunContext context)
    {
        var path = PathOf(code);
        engine.SetSearchPaths(SearchPaths(code).ToArray());

        var source = engine.CreateScriptSourceFromString(code.Text, path, SourceCodeKind.File);
        var errors = new ErrorCollector(code);
        var compiled = source.Compile(errors);
        Diagnose(code, errors.Diagnostics);

        var output = context.OutputStream ?? Stream.Null;
        var error = context.ErrorStream ?? Stream.Null;
        engine.Runtime.IO.SetOutput(output, s_utf8);
        engine.Runtime.IO.SetErrorOutput(error, s_utf8);
        try
        {
            var scope = engine.CreateScope();
            scope.SetVariable("__name__", "__main__");
            scope.SetVariable("__file__", path);
            compiled.Execute(scope);
        }
        catch (SystemExitException exit)
        {
            var status = exit.GetExitCode(out var other);
            if (status != 0 || other is not null)
                throw new ExecuteException($"SystemExit: {other ?? status}", TextPosition.None, exit);
        }
        catch (SyntaxErrorException syntax)
        {
            var position = new TextPosition(syntax.Line, syntax.Column);
            Diagnose(code, new[] { new Diagnostic($"PY{syntax.ErrorCode}", syntax.Message, DiagnosticSeverity.Error, ReferenceOf(code, position)) });
        }
        catch (Exception ex) when (ex is not ExecuteException)
        {
            var operations = engine.GetService<ExceptionOperations>();
            var line = operations.GetStackFrames(ex)
                                 .Where(f => f.GetFileName() == path)
                                 .Select(f => f.GetFileLineNumber())
                                 .LastOrDefault();
            throw new ExecuteException(operations.FormatException(ex).TrimEnd(), line > 0 ? new TextPosition(line, 1) : TextPosition.None, ex);
        }
        finally
        {
            Flush(engine.Runtime.IO.OutputWriter);
            Flush(engine.Runtime.IO.ErrorWriter);
            engine.Runtime.IO.SetOutput(Stream.Null, s_utf8);
            engine.Runtime.IO.SetErrorOutput(Stream.Null, s_utf8);
        }
    }

    private static void Flush(TextWriter writer)
    {
        try
        {
            writer?.Flush();
        }
        catch (ObjectDisposedException)
        {
        }
    }

    /// <summary>
    /// The engine's own paths, the script's folder, the code's environment, the code's libraries
    /// and the search paths the user set.
    /// </summary>
    private IEnumerable<string> SearchPaths(Code code)
    {
        var paths = new List<string>(_basePaths);
        if (code.Uri is { IsAbsoluteUri: true, IsFile: true } uri)
            paths.Add(Path.GetDirectoryName(uri.LocalPath));
        if (code.Environ?.Location is { } location)
            paths.Add(location);
        paths.AddRange(code.Libraries.Select(l => l.Base).Where(u => u is { IsAbsoluteUri: true, IsFile: true }).Select(u => u.LocalPath));
        if (Environs is FolderEnvirons environs)
            paths.AddRange(environs.SearchPaths);
        return paths.Distinct();
    }

    private sealed class ErrorCollector : ErrorListener
    {
        private readonly Code _code;

        public ErrorCollector(Code code) => _code = code;

        public List<Diagnostic> Diagnostics { get; } = new();

        public override void ErrorReported(ScriptSource source, string message, SourceSpan span, int errorCode, Severity severity)
        {
            var kind = severity is Severity.Error or Severity.FatalError ? DiagnosticSeverity.Error
                     : severity == Severity.Warning ? DiagnosticSeverity.Warning : DiagnosticSeverity.Info;
            var position = new TextPosition(span.Start.Line, span.Start.Column);
            // The parser may report an error twice.
            if (Diagnostics.Any(d => d.Message == message && d.Reference.Position == position))
                return;
            Diagnostics.Add(new Diagnostic($"PY{errorCode}", message, kind, ReferenceOf(_code, position)));
        }
    }

    private sealed class PythonRuntime : LanguageRuntime
    {
        private readonly PythonLanguage _language;

        public PythonRuntime(PythonLanguage language) => _language = language;

        /// <summary>
        /// IronPython interprets or compiles scripts to dynamic methods; it makes no assemblies.
        /// </summary>
        public override IEnumerable<Assembly> GetGeneratedAssemblies() => Array.Empty<Assembly>();

        /// <summary>
        /// Purges the installed packages (the environment folders) and starts a fresh engine.
        /// </summary>
        public override void Reset()
        {
            if (_language.Environs is FolderEnvirons environs && Directory.Exists(Path.Combine(environs.Root, "envs")))
                Directory.Delete(Path.Combine(environs.Root, "envs"), true);
            _language.CreateEngine();
        }

        public override void Reload()
        {
            _language.CreateEngine();
            RhinoCode.Logger.Info($"Engine reloaded: {_language.Id}");
        }
    }
}
