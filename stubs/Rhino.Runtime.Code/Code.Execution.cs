// Stand-in for the host's code runtime (Rhino.Runtime.Code.Code): a code's environment, debug
// controls and profiler.
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Execution.Profiling;

namespace Rhino.Runtime.Code;

public partial class Code
{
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

    public bool HasEnviron => Environ is not null;
    public IEnviron Environ { get; private set; }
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
            Environ = environ;
            EnvironSet?.Invoke(this, new EnvironSetEventArgs());
        }
    }
}
