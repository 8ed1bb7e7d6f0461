// Stand-in for the host's code runtime (Rhino.Runtime.Code.Execution.Debugging): debug controls,
// breakpoints and the data of paused executions.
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

public abstract class DebugBreakpoint
{
    public bool IsActive { get; set; } = true;

    public abstract string Title { get; }
}

/// <summary>
/// A breakpoint at a position in a code.
/// </summary>
public sealed class CodeReferenceBreakpoint : DebugBreakpoint
{
    public CodeReferenceBreakpoint(CodeReference reference) => Reference = reference;

    public CodeReference Reference { get; }

    public override string Title => Reference.ToString();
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

    public event EventHandler Changed;

    public void Add(IEnumerable<DebugBreakpoint> breakpoints)
    {
        _breakpoints.AddRange(breakpoints);
        Changed?.Invoke(this, EventArgs.Empty);
    }

    public IEnumerable<CodeReferenceBreakpoint> WhereReferences(ICode code) =>
        _breakpoints.OfType<CodeReferenceBreakpoint>()
                    .Where(b => b.Reference.References(code.Uri))
                    .OrderBy(b => b.Reference.Position);

    public IEnumerable<DebugBreakpoint> WhereBreaks(ICode code) => WhereReferences(code);

    public void Read(IReader reader)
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

    public void Write(IWriter writer)
    {
        var i = 0;
        foreach (var breakpoint in _breakpoints.OfType<CodeReferenceBreakpoint>())
        {
            writer.WriteUri($"uri{i}", breakpoint.Reference.Uri);
            writer.WriteInt32($"line{i}", breakpoint.Reference.Position.Line);
            writer.WriteInt32($"column{i}", breakpoint.Reference.Position.Column);
            writer.WriteBoolean($"active{i}", breakpoint.IsActive);
            i++;
        }
    }

    public IEnumerator<DebugBreakpoint> GetEnumerator() => _breakpoints.GetEnumerator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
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
/// What the debugger recorded of the runs: contexts, threads and where it is paused.
/// </summary>
public interface IDebugData
{
    int GetRunCount();
    IEnumerable<ContextIdentity> GetContexts(int runCount);
    IEnumerable<ExecThread> GetThreads(int runCount, ContextIdentity context);
    bool IsRunning(ContextIdentity context);
    ContextIdentity CurrentContext { get; }
    ExecThread CurrentThread { get; }
}

public interface IDebugControls
{
    DebugControlsState State { get; }
    IDebugData Results { get; }
    DebugBreakpointSet Breakpoints { get; }
}
