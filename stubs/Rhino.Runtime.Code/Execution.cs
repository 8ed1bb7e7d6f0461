// Stand-in for the host's code runtime (Rhino.Runtime.Code.Execution): execution contexts,
// threads, frames, variables and references into codes.
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Execution;

/// <summary>
/// Kind of a build or run; also the kind of an output stream (Lines: line by line).
/// </summary>
public enum BuildKind
{
    None,
    Execute,
    Debug,
    Profile,
    Lines,
}

/// <summary>
/// What happens to a run's output streams between runs.
/// </summary>
public enum ResetStreamPolicy
{
    Inherit,
}

/// <summary>
/// Why execution stopped at a frame.
/// </summary>
public enum ExecEvent
{
    Line,
    Call,
    Returned,
    Exception,
}

/// <summary>
/// Options of one run of a code: its context, its output streams and what to do before it.
/// </summary>
public partial class RunContext
{
    public RunContext() : this(ContextIdentity.Empty, false, false)
    {
    }

    /// <summary>
    /// A run in the named context; the two host flags are accepted and not used by the stand-in.
    /// </summary>
    public RunContext(ContextIdentity contextId, bool hostFlag1, bool hostFlag2) => ContextId = contextId ?? ContextIdentity.Empty;

    internal ContextIdentity ContextId { get; }

    /// <summary>
    /// Store the code to its storage before running.
    /// </summary>
    public bool SaveCode { get; set; }

    /// <summary>
    /// Restore the code's packages before running.
    /// </summary>
    public bool RestorePackages { get; set; }

    /// <summary>
    /// Record the run as one undo step of the host document (the stand-in host has no document).
    /// </summary>
    public bool RecordDocumentUndo { get; set; }

    public ResetStreamPolicy ResetStreamsPolicy { get; set; }

    /// <summary>
    /// Where the script's standard output goes, as UTF-8 text.
    /// </summary>
    public Stream OutputStream { get; set; }

    /// <summary>
    /// Where the script's standard error goes, as UTF-8 text.
    /// </summary>
    public Stream ErrorStream { get; set; }
}

/// <summary>
/// A failed run of a code, at a position of its text.
/// </summary>
public class ExecuteException : Exception
{
    public ExecuteException(string message, TextPosition position, Exception inner = null) : base(message, inner) => Position = position ?? TextPosition.None;

    public TextPosition Position { get; }
}

/// <summary>
/// A code that does not compile; its diagnostics tell why.
/// </summary>
public class CompileException : Exception
{
    public CompileException(string message, IEnumerable<Diagnostics.Diagnostic> diagnosis) : base(message) => Diagnosis = diagnosis.ToArray();

    public IEnumerable<Diagnostics.Diagnostic> Diagnosis { get; }
}

public delegate void ExecTracerAttachedHandler(Guid codeId, IExecTracer tracer);

public delegate void ExecTracerDetachedHandler(IExecTracer tracer);

/// <summary>
/// Something that follows the runs of codes (debug controls, profilers).
/// </summary>
public interface IExecTracer
{
    event ExecTracerAttachedHandler Attached;
    event ExecTracerDetachedHandler Detached;
}

/// <summary>
/// A position inside a code identified by URI.
/// </summary>
public sealed class CodeReference : IEquatable<CodeReference>
{
    public CodeReference(Uri uri, TextPosition position)
    {
        Uri = uri;
        Position = position;
    }

    public static CodeReference Empty { get; } = new(StorageExtensions.EmptyUri, TextPosition.None);

    public Uri Uri { get; }
    public TextPosition Position { get; }

    public bool References(Uri uri) => uri is not null && Uri == uri;

    /// <summary>
    /// Opens the code this reference points into (a stored file).
    /// </summary>
    public bool TryCreateCode(out Code code)
    {
        code = RhinoCode.TryCreateCodeOf(Uri);
        return code is not null;
    }

    public bool Equals(CodeReference other) => other is not null && Uri == other.Uri && Position == other.Position;
    public override bool Equals(object obj) => obj is CodeReference other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(Uri, Position);
    public static bool operator ==(CodeReference a, CodeReference b) => a is null ? b is null : a.Equals(b);
    public static bool operator !=(CodeReference a, CodeReference b) => !(a == b);

    public override string ToString() => $"{Uri?.GetEndpointTitle()}:{Position}";
}

/// <summary>
/// A named execution context; ordered by creation.
/// </summary>
public sealed class ContextIdentity : IComparable<ContextIdentity>, IEquatable<ContextIdentity>
{
    private static long s_next;
    private readonly long _order;

    public ContextIdentity(string name)
    {
        Name = name;
        _order = Interlocked.Increment(ref s_next);
    }

    public static ContextIdentity Empty { get; } = new(string.Empty);

    public string Name { get; }

    public int CompareTo(ContextIdentity other) => other is null ? 1 : _order.CompareTo(other._order);
    public bool Equals(ContextIdentity other) => other is not null && _order == other._order;
    public override bool Equals(object obj) => obj is ContextIdentity other && Equals(other);
    public override int GetHashCode() => _order.GetHashCode();
    public static bool operator ==(ContextIdentity a, ContextIdentity b) => a is null ? b is null : a.Equals(b);
    public static bool operator !=(ContextIdentity a, ContextIdentity b) => !(a == b);

    public override string ToString() => Name;
}

public sealed class ExecFrameId
{
    public ExecFrameId(string name) => Name = name;

    public string Name { get; }
}

/// <summary>
/// One frame of a thread's call stack.
/// </summary>
public class ExecFrame
{
    public ExecFrame(ExecFrameId frameId, CodeReference reference)
    {
        FrameId = frameId;
        Reference = reference;
        ContextId = ContextIdentity.Empty;
    }

    public ExecFrame(ContextIdentity contextId, ExecFrameId frameId, CodeReference reference, ExecEvent execEvent, Exception exception = null)
        : this(frameId, reference)
    {
        ContextId = contextId ?? ContextIdentity.Empty;
        Event = execEvent;
        Exception = exception;
    }

    public ContextIdentity ContextId { get; }
    public ExecEvent Event { get; }
    public Exception Exception { get; }

    public static ExecFrame Empty { get; } = new(new ExecFrameId(string.Empty), CodeReference.Empty);

    /// <summary>
    /// The variables in scope where the frame stopped.
    /// </summary>
    public IReadOnlyList<ExecVariable> Variables { get; init; } = Array.Empty<ExecVariable>();

    /// <summary>
    /// The value of an expression in the frame; null when it does not name a variable.
    /// </summary>
    public virtual ExecVariable Evaluate(string expression) => Variables.FirstOrDefault(v => v.Id.Name == expression?.Trim());

    public ExecFrameId FrameId { get; }
    public CodeReference Reference { get; }
}

public enum ExecFrameStackState
{
    Empty,
    Running,
    Completed,
    Errored,
}

public sealed class ExecFrameStack : IEnumerable<ExecFrame>
{
    private readonly ExecFrame[] _frames;

    public ExecFrameStack(IEnumerable<ExecFrame> frames, ExecFrameStackState state)
    {
        _frames = frames.ToArray();
        State = state;
    }

    public int Length => _frames.Length;
    public ExecFrameStackState State { get; }

    public IEnumerator<ExecFrame> GetEnumerator() => ((IEnumerable<ExecFrame>)_frames).GetEnumerator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

public class ExecThreadId : IEquatable<ExecThreadId>
{
    public ExecThreadId(string name, int id)
    {
        Name = name;
        Id = id;
    }

    public static ExecThreadId Empty { get; } = new(string.Empty, 0);

    public string Name { get; }
    public int Id { get; }

    public bool Equals(ExecThreadId other) => other is not null && Id == other.Id && Name == other.Name;
    public override bool Equals(object obj) => obj is ExecThreadId other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(Name, Id);
    public static bool operator ==(ExecThreadId a, ExecThreadId b) => a is null ? b is null : a.Equals(b);
    public static bool operator !=(ExecThreadId a, ExecThreadId b) => !(a == b);
}

public sealed class ExecThreadIdNative : ExecThreadId
{
    public ExecThreadIdNative(string name, int id, ulong nativeThreadId) : base(name, id) => NativeThreadId = nativeThreadId;

    public ulong NativeThreadId { get; }
}

/// <summary>
/// A thread of an execution, with its stack of frames.
/// </summary>
public class ExecThread
{
    public ExecThread(ExecThreadId id, ExecFrameStack frames)
    {
        Id = id;
        Frames = frames;
    }

    public static ExecThread Empty { get; } = new(ExecThreadId.Empty, new ExecFrameStack(Array.Empty<ExecFrame>(), ExecFrameStackState.Empty));

    public ExecThreadId Id { get; }
    public ExecFrameStack Frames { get; }
    public ExecFrame CurrentFrame => Frames.FirstOrDefault() ?? ExecFrame.Empty;
}

public sealed class ExecVariableId
{
    public ExecVariableId(string name, string typeIdentifier)
    {
        Name = name;
        TypeIdentifier = typeIdentifier;
    }

    public string Name { get; }
    public string TypeIdentifier { get; }
}

/// <summary>
/// A variable of a paused frame, or the value of a watch expression; an object's members are
/// listed when it is expanded.
/// </summary>
public class ExecVariable : Debugging.IDebugExpressionResult
{
    private readonly object _value;
    private readonly Func<IEnumerable<ExecVariable>> _members;

    public ExecVariable(ExecVariableId id, object value, Func<IEnumerable<ExecVariable>> members = null)
    {
        Id = id;
        _value = value;
        _members = members;
    }

    public ExecVariableId Id { get; }

    /// <summary>
    /// A name starting with an underscore is private.
    /// </summary>
    public bool IsPrivate => Id.Name.StartsWith('_');

    public string GetValueRepr() => _value?.ToString() ?? "None";

    public bool CanExpand => _members is not null;

    public IEnumerable<Debugging.IDebugExpressionResult> Expand() => _members?.Invoke() ?? Enumerable.Empty<ExecVariable>();
}
