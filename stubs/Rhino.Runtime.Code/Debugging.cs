// Stand-in for the host's code runtime (Rhino.Runtime.Code.Execution.Debugging): debug controls,
// breakpoints, watch expressions and the data of debugged runs.
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Execution.Debugging;

public enum DebugControlsState
{
    Detatched,
    Attached,
    Stopped,
    Disconnected,
}

/// <summary>
/// When a debugged run pauses on an exception: the language's default (uncaught exceptions), never,
/// or on any exception raised.
/// </summary>
public enum DebugPauseOnExceptionPolicy
{
    Default,
    NoPause,
    PauseOnAny,
}

public abstract class DebugBreakpoint
{
    public bool IsActive { get; set; } = true;

    public abstract string Title { get; }
}

/// <summary>
/// A breakpoint at a position in a code; equal to another at the same reference.
/// </summary>
public sealed class CodeReferenceBreakpoint : DebugBreakpoint
{
    public CodeReferenceBreakpoint(CodeReference reference) => Reference = reference;

    public CodeReference Reference { get; internal set; }

    public override string Title => Reference.ToString();

    public override bool Equals(object obj) => obj is CodeReferenceBreakpoint other && other.Reference == Reference;
    public override int GetHashCode() => Reference.GetHashCode();
}

/// <summary>
/// The breakpoints of a set of debug controls, queried per code.
/// </summary>
public sealed class DebugBreakpointSet : IEnumerable<DebugBreakpoint>, ISerializable
{
    private readonly List<DebugBreakpoint> _breakpoints = new();

    public DebugBreakpointSet()
    {
    }

    public DebugBreakpointSet(IEnumerable<DebugBreakpoint> breakpoints) => _breakpoints.AddRange(breakpoints);

    public event Action<DebugBreakpointSet> Changed;

    private void Change(Action change)
    {
        lock (_breakpoints)
            change();
        Changed?.Invoke(this);
    }

    private DebugBreakpoint[] Items()
    {
        lock (_breakpoints)
            return _breakpoints.ToArray();
    }

    /// <summary>
    /// Adds the breakpoints not already in the set.
    /// </summary>
    public void Add(IEnumerable<DebugBreakpoint> breakpoints) => Change(() => _breakpoints.AddRange(breakpoints.Where(b => !_breakpoints.Contains(b)).ToArray()));

    public void Remove(IEnumerable<DebugBreakpoint> breakpoints)
    {
        var removed = breakpoints.ToArray();
        Change(() => _breakpoints.RemoveAll(b => removed.Contains(b)));
    }

    public IEnumerable<CodeReferenceBreakpoint> WhereReferences(ICode code) =>
        Items().OfType<CodeReferenceBreakpoint>()
               .Where(b => b.Reference.References(code?.Uri))
               .OrderBy(b => b.Reference.Position)
               .ToArray();

    /// <summary>
    /// The breakpoints set in the code, active or not.
    /// </summary>
    public IEnumerable<DebugBreakpoint> WhereBreaks(ICode code) => WhereReferences(code);

    /// <summary>
    /// True when any of the code's breakpoints is active.
    /// </summary>
    public bool AreActive(ICode code) => WhereReferences(code).Any(b => b.IsActive);

    public void Activate(ICode code) => Change(() => { foreach (var b in WhereReferences(code)) b.IsActive = true; });

    public void Deactivate(ICode code) => Change(() => { foreach (var b in WhereReferences(code)) b.IsActive = false; });

    public void Activate(DebugBreakpoint breakpoint) => Change(() => breakpoint.IsActive = true);

    public void Deactivate(DebugBreakpoint breakpoint) => Change(() => breakpoint.IsActive = false);

    public void RemoveBreakpoints(ICode code)
    {
        var removed = WhereReferences(code).ToArray();
        Change(() => _breakpoints.RemoveAll(b => removed.Contains(b)));
    }

    /// <summary>
    /// Moves the code's breakpoints to <paramref name="uri"/> (after the code's file was renamed).
    /// </summary>
    public void UpdateReferences(Uri uri, ICode code)
    {
        var moved = WhereReferences(code).ToArray();
        Change(() => { foreach (var b in moved) b.Reference = new CodeReference(uri, b.Reference.Position); });
    }

    /// <summary>
    /// The active breakpoint at the line of a code, if any.
    /// </summary>
    internal bool BreaksAt(Uri uri, int line) =>
        Items().OfType<CodeReferenceBreakpoint>().Any(b => b.IsActive && b.Reference.References(uri) && b.Reference.Position.Line == line);

    public void Read(IReader reader)
    {
        lock (_breakpoints)
        {
            _breakpoints.Clear();
            for (var i = 0; reader.TryReadUri($"uri{i}", out var uri); i++)
            {
                reader.TryReadInt32($"line{i}", out var line);
                reader.TryReadInt32($"column{i}", out var column);
                reader.TryReadBoolean($"active{i}", out var active);
                _breakpoints.Add(new CodeReferenceBreakpoint(new CodeReference(uri, new TextPosition(line, column))) { IsActive = active });
            }
        }
    }

    public void Write(IWriter writer)
    {
        var i = 0;
        foreach (var breakpoint in Items().OfType<CodeReferenceBreakpoint>())
        {
            writer.WriteUri($"uri{i}", breakpoint.Reference.Uri);
            writer.WriteInt32($"line{i}", breakpoint.Reference.Position.Line);
            writer.WriteInt32($"column{i}", breakpoint.Reference.Position.Column);
            writer.WriteBoolean($"active{i}", breakpoint.IsActive);
            i++;
        }
    }

    public IEnumerator<DebugBreakpoint> GetEnumerator() => ((IEnumerable<DebugBreakpoint>)Items()).GetEnumerator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>
/// The watch expressions of a set of debug controls.
/// </summary>
public sealed class DebugExpressionSet
{
    private string[] _expressions = Array.Empty<string>();

    public event Action<DebugExpressionSet> Changed;

    internal IReadOnlyList<string> Expressions => _expressions;

    public void Set(IEnumerable<string> expressions)
    {
        var next = (expressions ?? Array.Empty<string>()).Where(e => !string.IsNullOrWhiteSpace(e)).ToArray();
        if (next.SequenceEqual(_expressions))
            return;
        _expressions = next;
        Changed?.Invoke(this);
    }
}

/// <summary>
/// A value of a watch expression or variable, expandable into its members.
/// </summary>
public interface IDebugExpressionResult
{
    bool CanExpand { get; }
    IEnumerable<IDebugExpressionResult> Expand();
}

/// <summary>
/// What the debugger recorded of the runs: contexts, threads and where it is paused. Runs are
/// counted from 1.
/// </summary>
public interface IDebugData
{
    int GetRunCount();
    IEnumerable<ContextIdentity> GetContexts(int runCount);
    IEnumerable<ExecThread> GetThreads(int runCount, ContextIdentity context);
    ContextIdentity GetLastContext(int runId);
    bool IsRunning(ContextIdentity context);
    ContextIdentity CurrentContext { get; }
    ExecThread CurrentThread { get; }
}

public delegate void DebugControlsEventHandler(IDebugControls controls);

/// <summary>
/// The debugger: one set of controls shared by the codes of an editor.
/// </summary>
public interface IDebugControls : IExecTracer
{
    event DebugControlsEventHandler Paused;
    event DebugControlsEventHandler Continued;
    event DebugControlsEventHandler SteppedOver;
    event DebugControlsEventHandler SteppedIn;
    event DebugControlsEventHandler SteppedOut;
    event DebugControlsEventHandler Resetted;

    DebugControlsState State { get; }
    IDebugData Results { get; }
    DebugBreakpointSet Breakpoints { get; }
    DebugExpressionSet Expressions { get; }
    DebugPauseOnExceptionPolicy PauseOnExceptionPolicy { get; }

    void SetPauseOnExceptionPolicy(DebugPauseOnExceptionPolicy policy);
    void ResetPauseOnExceptionPolicy();
    void Continue();
    void ContinueWith(ContextIdentityGroup contexts);
    void StepIn();
    void StepInWith(ContextIdentityGroup contexts);
    void StepOver();
    void StepOverWith(ContextIdentityGroup contexts);
    void StepOut();
    void StepOutWith(ContextIdentityGroup contexts);
    void Stop();
    void Disconnect();
    void Reset();
}

/// <summary>
/// Options of one debugged run of a code.
/// </summary>
public class DebugContext : RunContext
{
    public DebugContext(ContextIdentity contextId, bool hostFlag1, bool hostFlag2) : base(contextId, hostFlag1, hostFlag2)
    {
    }
}

/// <summary>
/// Ends a debugged run that the user stopped.
/// </summary>
public class DebugStopException : Exception
{
    public DebugStopException() : base("Debugging stopped")
    {
    }
}

/// <summary>
/// The runs recorded by a set of debug controls: for each run its contexts, and for each context
/// the threads that ran in it with their last frames.
/// </summary>
internal sealed class DebugData : IDebugData
{
    private readonly object _lock = new();
    private readonly List<List<(ContextIdentity Context, List<ExecThread> Threads)>> _runs = new();
    private readonly HashSet<ContextIdentity> _running = new();

    public ContextIdentity CurrentContext { get; internal set; } = ContextIdentity.Empty;
    public ExecThread CurrentThread { get; internal set; } = ExecThread.Empty;

    public int GetRunCount()
    {
        lock (_lock)
            return _runs.Count;
    }

    public IEnumerable<ContextIdentity> GetContexts(int runCount)
    {
        lock (_lock)
            return runCount >= 1 && runCount <= _runs.Count ? _runs[runCount - 1].Select(c => c.Context).ToArray() : Array.Empty<ContextIdentity>();
    }

    public IEnumerable<ExecThread> GetThreads(int runCount, ContextIdentity context)
    {
        lock (_lock)
            return runCount >= 1 && runCount <= _runs.Count
                ? _runs[runCount - 1].Where(c => c.Context == context).SelectMany(c => c.Threads).ToArray()
                : Array.Empty<ExecThread>();
    }

    public ContextIdentity GetLastContext(int runId) => GetContexts(runId).LastOrDefault() ?? ContextIdentity.Empty;

    public bool IsRunning(ContextIdentity context)
    {
        lock (_lock)
            return _running.Contains(context);
    }

    /// <summary>
    /// Starts a new run in the context, on the calling thread.
    /// </summary>
    internal ExecThreadId Begin(ContextIdentity context)
    {
        var thread = CreateThread(CurrentThreadId(), Array.Empty<ExecFrame>(), ExecFrameStackState.Running);
        lock (_lock)
        {
            _runs.Add(new() { (context, new List<ExecThread> { thread }) });
            _running.Add(context);
        }
        return thread.Id;
    }

    /// <summary>
    /// Ends the last run; an error leaves the frame where it happened.
    /// </summary>
    internal void End(ContextIdentity context, ExecThreadId threadId, ExecFrame errorFrame)
    {
        var ended = errorFrame is null
            ? CreateThread(threadId, Array.Empty<ExecFrame>(), ExecFrameStackState.Completed)
            : CreateThread(threadId, new[] { errorFrame }, ExecFrameStackState.Errored);
        lock (_lock)
        {
            _running.Remove(context);
            if (_runs.Count > 0)
                foreach (var entry in _runs[^1].Where(c => c.Context == context))
                {
                    var i = entry.Threads.FindIndex(t => t.Id == threadId);
                    if (i >= 0)
                        entry.Threads[i] = ended;
                }
        }
        CurrentContext = ContextIdentity.Empty;
        CurrentThread = ExecThread.Empty;
    }

    /// <summary>
    /// The thread of the last run stopped at <paramref name="frames"/> (innermost first).
    /// </summary>
    internal void Pause(ContextIdentity context, ExecThreadId threadId, IEnumerable<ExecFrame> frames)
    {
        var paused = CreateThread(threadId, frames, ExecFrameStackState.Running);
        lock (_lock)
        {
            if (_runs.Count > 0)
                foreach (var entry in _runs[^1].Where(c => c.Context == context))
                {
                    var i = entry.Threads.FindIndex(t => t.Id == threadId);
                    if (i >= 0)
                        entry.Threads[i] = paused;
                }
        }
        CurrentContext = context;
        CurrentThread = paused;
    }

    internal void Clear()
    {
        lock (_lock)
            _runs.Clear();
        CurrentContext = ContextIdentity.Empty;
        CurrentThread = ExecThread.Empty;
    }

    private static ExecThreadId CurrentThreadId()
    {
        var thread = Thread.CurrentThread;
        return new ExecThreadId(thread.Name ?? $"Thread {thread.ManagedThreadId}", thread.ManagedThreadId);
    }

    private static ExecThread CreateThread(ExecThreadId id, IEnumerable<ExecFrame> frames, ExecFrameStackState state) =>
        new(id, new ExecFrameStack(frames, state));
}

/// <summary>
/// The debug controls of the stand-in platform: hold breakpoints, watch expressions and the pause
/// policy, and record the runs of the codes debugged under them. The language reports each line,
/// return and exception of a debugged run (IronPython's trace hook); where a breakpoint, a step or
/// the exception policy says so, the run's thread waits until the user continues, steps or stops.
/// The events reach the editor on the UI thread.
/// </summary>
internal sealed class ScriptDebugControls : IDebugControls
{
    private enum StepMode { Run, StepIn, StepOver, StepOut }

    private readonly DebugData _results = new();
    private readonly object _gate = new();
    private volatile bool _stopRequested;
    private bool _paused;
    private StepMode _mode;
    private int _stepDepth;
    private int _pausedDepth;
    private ContextIdentity _runContext = ContextIdentity.Empty;
    private ExecThreadId _runThread = ExecThreadId.Empty;
    private Uri _runUri;

    public event ExecTracerAttachedHandler Attached;
    public event ExecTracerDetachedHandler Detached;
    public event DebugControlsEventHandler Paused;
    public event DebugControlsEventHandler Continued;
    public event DebugControlsEventHandler SteppedOver;
    public event DebugControlsEventHandler SteppedIn;
    public event DebugControlsEventHandler SteppedOut;
    public event DebugControlsEventHandler Resetted;

    public DebugControlsState State { get; private set; } = DebugControlsState.Detatched;
    public IDebugData Results => _results;
    public DebugBreakpointSet Breakpoints { get; } = new();
    public DebugExpressionSet Expressions { get; } = new();
    public DebugPauseOnExceptionPolicy PauseOnExceptionPolicy { get; private set; } = DebugPauseOnExceptionPolicy.Default;

    public void SetPauseOnExceptionPolicy(DebugPauseOnExceptionPolicy policy) => PauseOnExceptionPolicy = policy;

    public void ResetPauseOnExceptionPolicy() => PauseOnExceptionPolicy = DebugPauseOnExceptionPolicy.Default;

    public void Continue() => Resume(StepMode.Run, Continued);
    public void StepIn() => Resume(StepMode.StepIn, SteppedIn);
    public void StepOver() => Resume(StepMode.StepOver, SteppedOver);
    public void StepOut() => Resume(StepMode.StepOut, SteppedOut);

    // The run is followed only when its context is one of those locked.
    public void ContinueWith(ContextIdentityGroup contexts) { if (Follows(contexts)) Continue(); }
    public void StepInWith(ContextIdentityGroup contexts) { if (Follows(contexts)) StepIn(); }
    public void StepOverWith(ContextIdentityGroup contexts) { if (Follows(contexts)) StepOver(); }
    public void StepOutWith(ContextIdentityGroup contexts) { if (Follows(contexts)) StepOut(); }

    private bool Follows(ContextIdentityGroup contexts) => contexts is null || contexts.Count == 0 || contexts.Contains(_runContext);

    /// <summary>
    /// Stops the debugged run: its Debug call ends with <see cref="DebugStopException"/>.
    /// </summary>
    public void Stop()
    {
        if (State != DebugControlsState.Attached && State != DebugControlsState.Disconnected)
            return;
        _stopRequested = true;
        State = DebugControlsState.Stopped;
        Release(StepMode.Run);
    }

    /// <summary>
    /// Lets the debugged run go to its end without breaking.
    /// </summary>
    public void Disconnect()
    {
        if (State != DebugControlsState.Attached)
            return;
        State = DebugControlsState.Disconnected;
        Release(StepMode.Run);
    }

    public void Reset()
    {
        _results.Clear();
        Resetted?.Invoke(this);
    }

    private void Resume(StepMode mode, DebugControlsEventHandler resumed)
    {
        if (Release(mode))
            resumed?.Invoke(this);
    }

    /// <summary>
    /// Lets the paused run go on in the mode; false when it was not paused.
    /// </summary>
    private bool Release(StepMode mode)
    {
        lock (_gate)
        {
            if (!_paused)
                return false;
            _mode = mode;
            _stepDepth = _pausedDepth;
            _paused = false;
            Monitor.PulseAll(_gate);
            return true;
        }
    }

    /// <summary>
    /// The controls following a debugged run of the code in this context, or null.
    /// </summary>
    internal static ScriptDebugControls Of(Code code, RunContext context) =>
        context is DebugContext && code.DebugControls is ScriptDebugControls controls && controls.State != DebugControlsState.Detatched ? controls : null;

    /// <summary>
    /// The context the run is recorded under.
    /// </summary>
    internal ContextIdentity RunContext => _runContext;

    private bool Following => State == DebugControlsState.Attached;

    private void ThrowIfStopped()
    {
        if (_stopRequested)
            throw new DebugStopException();
    }

    /// <summary>
    /// A line of <paramref name="uri"/> is about to run, <paramref name="depth"/> frames deep.
    /// </summary>
    internal void OnLine(Uri uri, int line, int depth, Func<IReadOnlyList<ExecFrame>> frames)
    {
        ThrowIfStopped();
        if (!Following)
            return;
        bool pause;
        lock (_gate)
            pause = _mode switch
            {
                StepMode.StepIn => uri is not null && uri == _runUri,
                StepMode.StepOver => depth <= _stepDepth,
                StepMode.StepOut => depth < _stepDepth,
                _ => false,
            };
        if (pause || Breakpoints.BreaksAt(uri, line))
            Pause(depth, frames());
    }

    /// <summary>
    /// A frame <paramref name="depth"/> deep returns: a step that ends there pauses in its caller.
    /// </summary>
    internal void OnReturn(int depth, Func<IReadOnlyList<ExecFrame>> callerFrames)
    {
        ThrowIfStopped();
        if (!Following || depth <= 1)
            return;
        bool pause;
        lock (_gate)
            pause = _mode == StepMode.StepIn || (_mode is StepMode.StepOver or StepMode.StepOut && depth <= _stepDepth);
        if (pause)
            Pause(depth - 1, callerFrames());
    }

    /// <summary>
    /// An exception is raised: the run pauses there when the policy is to pause on any.
    /// </summary>
    internal void OnException(int depth, Func<IReadOnlyList<ExecFrame>> frames)
    {
        ThrowIfStopped();
        if (Following && PauseOnExceptionPolicy == DebugPauseOnExceptionPolicy.PauseOnAny)
            Pause(depth, frames());
    }

    /// <summary>
    /// An exception ends the run: it pauses where it was raised under the default policy.
    /// </summary>
    internal void OnUnhandled(int depth, IReadOnlyList<ExecFrame> frames)
    {
        if (Following && PauseOnExceptionPolicy == DebugPauseOnExceptionPolicy.Default && frames is { Count: > 0 })
            Pause(depth, frames);
        ThrowIfStopped();
    }

    /// <summary>
    /// Records where the run stopped, tells the editor and waits until the user lets it go on.
    /// </summary>
    private void Pause(int depth, IReadOnlyList<ExecFrame> frames)
    {
        _results.Pause(_runContext, _runThread, frames);
        lock (_gate)
        {
            _paused = true;
            _pausedDepth = depth;
            _mode = StepMode.Run;
        }
        OnUi(() => Paused?.Invoke(this));
        lock (_gate)
            while (_paused)
                Monitor.Wait(_gate);
        ThrowIfStopped();
    }

    private static void OnUi(Action action)
    {
        if (Eto.Forms.Application.Instance is { } app)
            app.Invoke(action);
        else
            action();
    }

    /// <summary>
    /// Runs <paramref name="run"/> as a debugged run of the code.
    /// </summary>
    internal async Task DebugAsync(Code code, RunContext context, Func<Task> run)
    {
        var contextId = context.ContextId == ContextIdentity.Empty ? new ContextIdentity($"{code.Title} (Debug)") : context.ContextId;
        _stopRequested = false;
        lock (_gate)
        {
            _mode = StepMode.Run;
            _paused = false;
        }
        _runContext = contextId;
        _runUri = code.Uri;
        State = DebugControlsState.Attached;
        _runThread = _results.Begin(contextId);
        OnUi(() => Attached?.Invoke(code.Id, this));
        ExecFrame errorFrame = null;
        try
        {
            await run().ConfigureAwait(false);
        }
        catch (ExecuteException ex)
        {
            errorFrame = new ExecFrame(contextId, new ExecFrameId("<module>"), new CodeReference(code.Uri, ex.Position), ExecEvent.Exception, ex.InnerException ?? ex);
            if (!_stopRequested)
                throw;
        }
        finally
        {
            _results.End(contextId, _runThread, errorFrame);
            State = DebugControlsState.Detatched;
            OnUi(() => Detached?.Invoke(this));
        }
        if (_stopRequested)
            throw new DebugStopException();
    }
}
