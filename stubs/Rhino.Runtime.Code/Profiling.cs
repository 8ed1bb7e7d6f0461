// Stand-in for the host's code runtime (Rhino.Runtime.Code.Execution.Profiling).
namespace Rhino.Runtime.Code.Execution.Profiling;

public interface IProfiler
{
}
