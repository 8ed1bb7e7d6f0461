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
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Languages;

/// <summary>
/// A Python language: one IronPython engine, which runs one script at a time.
/// </summary>
internal sealed class PythonLanguage : ScriptLanguage
{
    private static readonly Encoding s_utf8 = new UTF8Encoding(false);
    internal static Encoding Utf8 => s_utf8;
    private readonly object _runLock = new();
    private readonly PythonRuntime _runtime;
    private ScriptEngine _engine;
    private string[] _basePaths = Array.Empty<string>();
    private readonly Dictionary<string, EditorLibrary> _libraries = new();

    private PythonLanguage(LanguageIdentity id, string folder)
        : base(id,
               new LanguageCapabilities { EditorKind = EditorKind.Native, CanExecute = true, CanDebug = true, CanDiagnose = true, CanTrace = true },
               "#",
               new FolderEnvirons(folder, () => RootOf(folder)),
               new StorageExtensionFilter($"{id.Name} Scripts", "py"))
    {
        _runtime = new PythonRuntime(this);
    }

    /// <summary>
    /// Python 3 runs here on the IronPython engine, unlike Rhino, which runs Python 3 scripts on
    /// CPython, so modules and packages that need CPython do not load here.
    /// </summary>
    public static PythonLanguage CreatePython3() => new(new LanguageIdentity("python", "Python", new Version(3, 4)), "python3");

    /// <summary>
    /// IronPython 2 runs here on the same IronPython 3.4 engine as Python 3, unlike Rhino, which
    /// runs it on IronPython 2.7, so Python 2 syntax such as the print statement fails to compile
    /// here.
    /// </summary>
    public static PythonLanguage CreateIronPython2() => new(new LanguageIdentity("ironpython", "IronPython", new Version(2, 7)), "ironpython2");

    public override LanguageRuntime Runtime => _runtime;

    protected override string DefaultText => $"#! {Id.Taxon.Family}{Id.Version.Major}\n\nprint(\"Hello from {Id.Name}\")\n";

    protected override void Load() => CreateEngine();

    private void CreateEngine()
    {
        // Tracing: scripts are compiled so that a debugger's trace hook sees every line.
        var engine = IronPython.Hosting.Python.CreateEngine(new Dictionary<string, object> { ["Tracing"] = true });
        lock (_runLock)
        {
            _engine = engine;
            _basePaths = engine.GetSearchPaths().ToArray();
        }
    }

    /// <summary>
    /// The help library of a module the engine holds: its builtins (name null) or the module of
    /// that name if the engine can import it (else null). One entry a public name of the module,
    /// its __doc__ the description; each card's page is an HTML file under the root's help folder.
    /// </summary>
    protected override EditorLibrary GetLibrary(string name)
    {
        lock (_runLock)
        {
            if (_engine is not { } engine)
                return null;
            var module = name ?? "builtins";
            if (_libraries.TryGetValue(module, out var built))
                return built;
            ScriptScope scope;
            try
            {
                scope = name is null ? IronPython.Hosting.Python.GetBuiltinModule(engine) : IronPython.Hosting.Python.ImportModule(engine, name);
            }
            catch (ImportException)
            {
                return _libraries[module] = null;
            }
            var folder = Path.Combine(RhinoCode.Directory, "help", Id.Name, module);
            Directory.CreateDirectory(folder);
            var library = new EditorLibrary(name ?? Id.Name, new Uri(folder + Path.DirectorySeparatorChar), Id.Spec) { Version = Id.Version };
            var ops = engine.Operations;
            string Doc(object value) => ops.TryGetMember(value, "__doc__", out object doc) && doc is string { Length: > 0 } text ? text.Trim() : null;
            var moduleDescription = (scope.TryGetVariable("__doc__", out object moduleDoc) && moduleDoc is string { Length: > 0 } text ? text.Trim() : null) ?? $"module {module}";
            var names = scope.GetVariableNames().Where(n => !n.StartsWith('_')).Order(StringComparer.Ordinal).ToArray();
            var path = new EditorLibraryPath(new Uri(module + "/", UriKind.Relative), module,
                new EditorLibraryCard(module, moduleDescription, Platform.HostHelpLibraries.Page(folder, module, moduleDescription, names)));
            foreach (var n in names)
            {
                object value = scope.GetVariable(n);
                var kind = value is null ? "NoneType" : ops.GetMember<string>(ops.GetMember(value, "__class__"), "__name__");
                var description = Doc(value) ?? $"{kind} {n}";
                var members = value is IronPython.Runtime.Types.PythonType ? ops.GetMemberNames(value).Where(m => !m.StartsWith('_')).Order(StringComparer.Ordinal) : Enumerable.Empty<string>();
                path.Add(new EditorLibraryEntry(library, new EditorLibraryCard(n, description, Platform.HostHelpLibraries.Page(folder, n, description, members)), default));
            }
            library.Root.Add(path);
            return _libraries[module] = library;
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

    internal override void DiagnoseText(Code code)
    {
        if (_engine is not { } engine)
            return;
        var errors = new ErrorCollector(code);
        engine.CreateScriptSourceFromString(code.Text, PathOf(code), SourceCodeKind.File).Compile(errors);
        code.Diagnostics.Set(errors.Diagnostics);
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
        // print() writes through to the run's streams, unbuffered.
        IronPython.Hosting.Python.GetSysModule(engine).SetVariable("stdout", new PythonStreamWriter(output));
        IronPython.Hosting.Python.GetSysModule(engine).SetVariable("stderr", new PythonStreamWriter(error));
        var debugger = ScriptDebugControls.Of(code, context);
        var trace = debugger is null ? null : new PythonTrace(engine, code, debugger);
        if (trace is not null)
            IronPython.Hosting.Python.SetTrace(engine, trace.Hook);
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
        catch (Exception ex) when (ex is not ExecuteException and not DebugStopException)
        {
            trace?.OnUnhandled();
            var operations = engine.GetService<ExceptionOperations>();
            var line = operations.GetStackFrames(ex)
                                 .Where(f => f.GetFileName() == path)
                                 .Select(f => f.GetFileLineNumber())
                                 .LastOrDefault();
            throw new ExecuteException(operations.FormatException(ex).TrimEnd(), line > 0 ? new TextPosition(line, 1) : TextPosition.None, ex);
        }
        finally
        {
            if (trace is not null)
                IronPython.Hosting.Python.SetTrace(engine, null);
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

/// <summary>
/// Python's sys.stdout/sys.stderr over a run's stream: each write goes straight to the stream.
/// </summary>
public sealed class PythonStreamWriter
{
    private readonly Stream _stream;

    public PythonStreamWriter(Stream stream) => _stream = stream;

    public void write(string text)
    {
        var bytes = PythonLanguage.Utf8.GetBytes(text ?? string.Empty);
        _stream.Write(bytes, 0, bytes.Length);
    }

    public void writelines(IEnumerable<object> lines)
    {
        foreach (var line in lines)
            write(line?.ToString());
    }

    public void flush() => _stream.Flush();
}


/// <summary>
/// IronPython's trace hook for a debugged run: reports each line, return and exception of the
/// run's frames to the debug controls, which may pause the run's thread there.
/// </summary>
internal sealed class PythonTrace
{
    private readonly ScriptEngine _engine;
    private readonly Code _code;
    private readonly string _path;
    private readonly ScriptDebugControls _debugger;
    private object _raised;
    private int _raisedDepth;
    private IReadOnlyList<ExecFrame> _raisedFrames;

    public PythonTrace(ScriptEngine engine, Code code, ScriptDebugControls debugger)
    {
        _engine = engine;
        _code = code;
        _path = ScriptLanguage.PathOf(code);
        _debugger = debugger;
        Hook = OnTrace;
    }

    public IronPython.Runtime.Exceptions.TracebackDelegate Hook { get; }

    private IronPython.Runtime.Exceptions.TracebackDelegate OnTrace(IronPython.Runtime.Exceptions.TraceBackFrame frame, string result, object payload)
    {
        var depth = 0;
        for (var f = frame; f is not null; f = f.f_back)
            depth++;
        switch (result)
        {
            case "line":
                _debugger.OnLine(UriOf(frame), LineOf(frame), depth, () => Frames(frame, ExecEvent.Line, null));
                break;
            case "return":
                _debugger.OnReturn(depth, () => Frames(frame.f_back, ExecEvent.Returned, null));
                break;
            case "exception":
                var value = payload is IronPython.Runtime.PythonTuple { Count: > 1 } info ? info[1] : payload;
                var error = new Exception(_engine.Operations.Format(value));
                // Where an exception is raised (not each frame it passes through): a pause on any
                // exception, and the frames for a pause when nothing catches it.
                if (ReferenceEquals(value, _raised))
                    break;
                _raised = value;
                _raisedDepth = depth;
                _raisedFrames = Frames(frame, ExecEvent.Exception, error);
                _debugger.OnException(depth, () => _raisedFrames);
                break;
        }
        return Hook;
    }

    /// <summary>
    /// The run ends with an exception: the debugger may pause where it was raised.
    /// </summary>
    public void OnUnhandled() => _debugger.OnUnhandled(_raisedDepth, _raisedFrames);

    private static int LineOf(IronPython.Runtime.Exceptions.TraceBackFrame frame) => Convert.ToInt32(frame.f_lineno);

    private Uri UriOf(IronPython.Runtime.Exceptions.TraceBackFrame frame)
    {
        var file = frame.f_code.co_filename;
        if (file == _path)
            return _code.Uri ?? StorageExtensions.EmptyUri;
        return Path.IsPathRooted(file) ? new Uri(file) : null;
    }

    private IReadOnlyList<ExecFrame> Frames(IronPython.Runtime.Exceptions.TraceBackFrame frame, ExecEvent execEvent, Exception error)
    {
        var frames = new List<ExecFrame>();
        for (var f = frame; f is not null; f = f.f_back, execEvent = ExecEvent.Line, error = null)
            frames.Add(new PythonExecFrame(_engine, _debugger.RunContext, f, UriOf(f) ?? StorageExtensions.EmptyUri, execEvent, error));
        return frames;
    }
}

/// <summary>
/// A paused Python frame: its variables as they were, and watch expressions evaluated over them.
/// </summary>
internal sealed class PythonExecFrame : ExecFrame
{
    private readonly ScriptEngine _engine;
    private readonly Dictionary<string, object> _names = new();

    public PythonExecFrame(ScriptEngine engine, ContextIdentity contextId, IronPython.Runtime.Exceptions.TraceBackFrame frame, Uri uri, ExecEvent execEvent, Exception error)
        : base(contextId, new ExecFrameId(frame.f_code.co_name), new CodeReference(uri, new TextPosition(Convert.ToInt32(frame.f_lineno), 1)), execEvent, error)
    {
        _engine = engine;
        foreach (var pair in frame.f_globals)
            _names[pair.Key.ToString()] = pair.Value;
        var locals = new List<ExecVariable>();
        if (frame.f_locals is IDictionary<object, object> names)
            foreach (var pair in names)
            {
                var name = pair.Key.ToString();
                _names[name] = pair.Value;
                locals.Add(Variable(name, pair.Value));
            }
        Variables = locals;
    }

    public override ExecVariable Evaluate(string expression)
    {
        if (string.IsNullOrWhiteSpace(expression))
            return null;
        try
        {
            var value = _engine.Execute(expression.Trim(), _engine.CreateScope(new Dictionary<string, object>(_names)));
            return Variable(expression.Trim(), (object)value);
        }
        catch (Exception)
        {
            return null;
        }
    }

    private string TypeName(object value) =>
        value is null ? "NoneType" : _engine.Operations.GetMember<string>(_engine.Operations.GetMember(value, "__class__"), "__name__");

    private ExecVariable Variable(string name, object value) =>
        new(new ExecVariableId(name, TypeName(value)), _engine.Operations.Format(value));
}
