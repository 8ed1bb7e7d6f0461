// Stand-in for the host's code runtime (Rhino.Runtime.Code.RhinoCode): the project servers.
using Rhino.Runtime.Code.Projects;

namespace Rhino.Runtime.Code;

public static partial class RhinoCode
{
    public static ProjectServerRegistry ProjectServers { get; } = new();
}
