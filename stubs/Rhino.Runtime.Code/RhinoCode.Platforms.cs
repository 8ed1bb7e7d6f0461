// Stand-in for the host's code runtime (Rhino.Runtime.Code.RhinoCode): the platform registry.
using Rhino.Runtime.Code.Platform;

namespace Rhino.Runtime.Code;

public static partial class RhinoCode
{
    public static PlatformRegistry Platforms { get; } = new();
}
