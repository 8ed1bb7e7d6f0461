// Stand-in for the host's code runtime (Rhino.Runtime.Code.Execution.Profiling): profilers of
// codes and the options of a profiled run.
namespace Rhino.Runtime.Code.Execution.Profiling;

/// <summary>
/// Follows the profiled runs of codes.
/// </summary>
public interface IProfiler : IExecTracer
{
    event Action<IProfiler> Resetted;
}

/// <summary>
/// Options of one profiled run of a code.
/// </summary>
public class ProfileContext : RunContext
{
    public ProfileContext(ContextIdentity contextId, bool hostFlag1, bool hostFlag2) : base(contextId, hostFlag1, hostFlag2)
    {
    }
}

/// <summary>
/// The stand-in's profiler: raises Attached/Detached around each profiled run of a code. It
/// collects no timings (the editor shows none).
/// </summary>
public sealed class ScriptProfiler : IProfiler
{
    public event ExecTracerAttachedHandler Attached;
    public event ExecTracerDetachedHandler Detached;
    public event Action<IProfiler> Resetted;

    internal async Task ProfileAsync(Code code, Func<Task> run)
    {
        Attached?.Invoke(code.Id, this);
        try
        {
            await run().ConfigureAwait(false);
        }
        finally
        {
            Detached?.Invoke(this);
        }
    }
}
