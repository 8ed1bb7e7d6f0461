// Stand-in for the host's code runtime (Rhino.Runtime.Code.Code): running, debugging and
// profiling a code, its packages, environment, libraries, debug controls and profiler.
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Execution.Profiling;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code;

/// <summary>
/// The libraries a code can reference (a project's libraries).
/// </summary>
public class CodeLibraries : IEnumerable<ILanguageLibrary>
{
    private ILanguageLibrary[] _libraries = Array.Empty<ILanguageLibrary>();

    public void Set(IEnumerable<ILanguageLibrary> libraries) => _libraries = (libraries ?? Array.Empty<ILanguageLibrary>()).ToArray();

    public IEnumerator<ILanguageLibrary> GetEnumerator() => ((IEnumerable<ILanguageLibrary>)_libraries).GetEnumerator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

public partial class Code
{
    /// <summary>
    /// Whether the packages the code's header names are installed in its environment.
    /// </summary>
    public enum RestoreStatus
    {
        NotRestored,
        Restored,
    }

    public sealed class EnvironSetEventArgs : EventArgs { }

    public sealed class DebugControlsSetEventArgs : EventArgs
    {
        public DebugControlsSetEventArgs(IDebugControls previous) => Previous = previous;
        public IDebugControls Previous { get; }
    }

    public sealed class ProfilerSetEventArgs : EventArgs
    {
        public ProfilerSetEventArgs(IProfiler previous) => Previous = previous;
        public IProfiler Previous { get; }
    }

    private IDebugControls _debugControls;
    private IProfiler _profiler;
    private IEnviron _environ;

    /// <summary>
    /// The language's compiled form of the code (C#), until <see cref="ExpireCache"/>.
    /// </summary>
    internal object ExecCache { get; set; }

    public CodeLibraries Libraries { get; } = new();

    public bool CanRun => Language?.Capabilities.CanExecute == true;
    public bool CanDebug => Language?.Capabilities.CanDebug == true;

    public bool HasEnviron => Environ is not null;

    /// <summary>
    /// The code's package environment: the one set from a template, else the language's default.
    /// </summary>
    public IEnviron Environ => _environ ?? Language?.Environs?.OfIdentity(FolderEnvirons.DefaultId);

    public event CodeEventHandler<EnvironSetEventArgs> EnvironSet;

    public bool HasDebugControls => _debugControls is not null;
    public IDebugControls DebugControls
    {
        get => _debugControls;
        set
        {
            var previous = _debugControls;
            _debugControls = value;
            DebugControlsSet?.Invoke(this, new DebugControlsSetEventArgs(previous));
        }
    }
    public event CodeEventHandler<DebugControlsSetEventArgs> DebugControlsSet;

    public bool HasProfiler => _profiler is not null;
    public IProfiler Profiler
    {
        get => _profiler;
        set
        {
            var previous = _profiler;
            _profiler = value;
            ProfilerSet?.Invoke(this, new ProfilerSetEventArgs(previous));
        }
    }
    public event CodeEventHandler<ProfilerSetEventArgs> ProfilerSet;

    public void SetEnviron(Template template)
    {
        if (!string.IsNullOrEmpty(template?.EnvironId) && Language?.Environs?.OfIdentity(template.EnvironId) is IEnviron environ)
        {
            _environ = environ;
            EnvironSet?.Invoke(this, new EnvironSetEventArgs());
        }
    }

    public RestoreStatus RestoredStatus
    {
        get
        {
            var specs = Text.GetPackageSpecs().Where(s => !s.IsAssemblyPath).ToArray();
            if (specs.Length == 0)
                return RestoreStatus.Restored;
            return Environ is FolderEnviron environ && specs.All(environ.Contains) ? RestoreStatus.Restored : RestoreStatus.NotRestored;
        }
    }

    /// <summary>
    /// Installs the packages the header names that the code's environment lacks.
    /// </summary>
    public void RestorePackages(IProgress<ProgressReport> reporter)
    {
        var environ = Environ as FolderEnviron;
        var missing = Text.GetPackageSpecs().Where(s => !s.IsAssemblyPath && environ?.Contains(s) != true).ToArray();
        if (missing.Length > 0)
        {
            if (environ is null)
                throw new InvalidOperationException($"{Language?.Id.Name ?? "This language"} has no package environment");
            environ.AddPackages(missing, reporter);
        }
        reporter?.Report(ProgressReport.Complete);
    }

    /// <summary>
    /// Drops the compiled form of the code: the next run compiles it again.
    /// </summary>
    public void ExpireCache() => ExecCache = null;

    /// <summary>
    /// A new, unsaved code of the same language, title and text, under the same debug controls and
    /// profiler.
    /// </summary>
    public Code Clone()
    {
        var clone = Language.CreateCode(Guid.NewGuid(), Text.ToString());
        clone.Title = Title;
        clone.Inputs.Set(Inputs);
        clone.Outputs.Set(Outputs);
        clone._environ = _environ;
        clone._debugControls = _debugControls;
        clone._profiler = _profiler;
        clone.Libraries.Set(Libraries);
        return clone;
    }

    /// <summary>
    /// Runs the code on the calling thread.
    /// </summary>
    public void Run(RunContext context) => Wait(() => ExecuteAsync(context));

    /// <summary>
    /// Runs the code on a worker thread.
    /// </summary>
    public Task RunAsync(RunContext context) => Task.Run(() => ExecuteAsync(context));

    /// <summary>
    /// Debugs the code to its end. Called on the UI thread, the script runs on a thread of its own,
    /// which waits while paused, and the UI's loop goes on until the script ends.
    /// </summary>
    public void Debug(DebugContext context)
    {
        if (!Eto.Wpf.UiLoop.IsUIThread)
        {
            Wait(() => DebugCoreAsync(context));
            return;
        }
        var run = Task.Run(() => DebugCoreAsync(context));
        run.ContinueWith(_ => Eto.Wpf.UiLoop.Post(() => { }));
        Eto.Wpf.UiLoop.Loop(() => run.IsCompleted);
        run.GetAwaiter().GetResult();
    }

    public Task DebugAsync(DebugContext context) => Task.Run(() => DebugCoreAsync(context));

    public void Profile(ProfileContext context) => Wait(() => ProfileCoreAsync(context));

    public Task ProfileAsync(ProfileContext context) => Task.Run(() => ProfileCoreAsync(context));

    /// <summary>
    /// Runs the code under its debug controls (a plain run when it has none).
    /// </summary>
    private Task DebugCoreAsync(DebugContext context) =>
        DebugControls is ScriptDebugControls controls ? controls.DebugAsync(this, context, () => ExecuteAsync(context)) : ExecuteAsync(context);

    /// <summary>
    /// Runs the code under its profiler (a plain run when it has none).
    /// </summary>
    private Task ProfileCoreAsync(ProfileContext context) =>
        Profiler is ScriptProfiler profiler ? profiler.ProfileAsync(this, () => ExecuteAsync(context)) : ExecuteAsync(context);

    /// <summary>
    /// Wraps an exception raised for this code (e.g. by the platform) as an
    /// <see cref="ExecuteException"/> at the line of the code it came from, if any.
    /// </summary>
    public ExecuteException Throw(RunContext context, Exception exception)
    {
        if (exception is null)
            return null;
        if (exception is ExecuteException execute)
            return execute;
        var path = ScriptLanguage.PathOf(this);
        var line = new System.Diagnostics.StackTrace(exception, true).GetFrames()
                         .Where(f => f.GetFileName() == path && f.GetFileLineNumber() > 0)
                         .Select(f => f.GetFileLineNumber())
                         .FirstOrDefault();
        return new ExecuteException(exception.Message, line > 0 ? new TextPosition(line, 1) : TextPosition.None, exception);
    }

    /// <summary>
    /// Runs to the end on the calling thread. The thread's synchronization context (the UI's) is
    /// set aside meanwhile, so a script's awaits do not wait for the blocked thread.
    /// </summary>
    private static void Wait(Func<Task> run)
    {
        var previous = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext(null);
        try
        {
            run().GetAwaiter().GetResult();
        }
        finally
        {
            SynchronizationContext.SetSynchronizationContext(previous);
        }
    }

    private async Task ExecuteAsync(RunContext context)
    {
        context ??= new RunContext();
        if (Language is not ScriptLanguage language || !CanRun)
        {
            var message = $"{Language?.Id.Name ?? "This"} code does not run";
            throw new ExecuteException(message, TextPosition.None, new LanguageFeatureNotSupportedException(message));
        }
        if (context.SaveCode && HasStorage)
            Store(Storage);
        if (context.RestorePackages && RestoredStatus == RestoreStatus.NotRestored)
            RestorePackages(null);
        try
        {
            await language.ExecuteAsync(this, context).ConfigureAwait(false);
        }
        catch (ExecuteException ex) when (context.ErrorStream is { } error)
        {
            // The error goes to the run's error stream as an interpreter prints it, then to the caller.
            var bytes = System.Text.Encoding.UTF8.GetBytes(ex.Message + Environment.NewLine);
            error.Write(bytes, 0, bytes.Length);
            error.Flush();
            throw;
        }
    }
}
