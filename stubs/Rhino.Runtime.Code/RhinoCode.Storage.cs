// Stand-in for the host's code runtime (Rhino.Runtime.Code.RhinoCode): the storage sites.
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code;

public static partial class RhinoCode
{
    public static StorageSiteRegistry StorageSites { get; } = new();
}
