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
/// policy, record the runs of the codes debugged under them and raise Attached/Detached around
/// each. Pausing and stepping (IronPython's trace hook) are not there yet: a run goes to its end,
/// and Stop ends it with <see cref="DebugStopException"/> once it has finished.
/// </summary>
internal sealed class ScriptDebugControls : IDebugControls
{
    private readonly DebugData _results = new();
    private volatile bool _stopRequested;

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

    // Nothing pauses yet, so there is nothing to resume or step.
    public void Continue() { }
    public void ContinueWith(ContextIdentityGroup contexts) { }
    public void StepIn() { }
    public void StepInWith(ContextIdentityGroup contexts) { }
    public void StepOver() { }
    public void StepOverWith(ContextIdentityGroup contexts) { }
    public void StepOut() { }
    public void StepOutWith(ContextIdentityGroup contexts) { }

    /// <summary>
    /// Stops the debugged run: its Debug call ends with <see cref="DebugStopException"/>.
    /// </summary>
    public void Stop()
    {
        if (State != DebugControlsState.Attached && State != DebugControlsState.Disconnected)
            return;
        _stopRequested = true;
        State = DebugControlsState.Stopped;
    }

    /// <summary>
    /// Lets the debugged run go to its end without breaking.
    /// </summary>
    public void Disconnect()
    {
        if (State == DebugControlsState.Attached)
            State = DebugControlsState.Disconnected;
    }

    public void Reset()
    {
        _results.Clear();
        Resetted?.Invoke(this);
    }

    /// <summary>
    /// Runs <paramref name="run"/> as a debugged run of the code.
    /// </summary>
    internal async Task DebugAsync(Code code, RunContext context, Func<Task> run)
    {
        var contextId = context.ContextId == ContextIdentity.Empty ? new ContextIdentity($"{code.Title} (Debug)") : context.ContextId;
        _stopRequested = false;
        State = DebugControlsState.Attached;
        var threadId = _results.Begin(contextId);
        Attached?.Invoke(code.Id, this);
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
            _results.End(contextId, threadId, errorFrame);
            State = DebugControlsState.Detatched;
            Detached?.Invoke(this);
        }
        if (_stopRequested)
            throw new DebugStopException();
    }
}
