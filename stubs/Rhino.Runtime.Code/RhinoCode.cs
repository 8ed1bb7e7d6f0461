// Stand-in for the host's code runtime (Rhino.Runtime.Code.RhinoCode): the runtime's entry point
// with its registries and logger.
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Logging;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code;

public static class RhinoCode
{
    public static Uri Base { get; } = new("rhinocode:///");

    public static LanguageRegistry Languages { get; } = new();

    public static Logger Logger { get; } = new();

    public static StorageSiteRegistry StorageSites { get; } = new();

    public static TargetOS TargetOS =>
        OperatingSystem.IsWindows() ? TargetOS.Windows :
        OperatingSystem.IsMacOS() ? TargetOS.Mac :
        OperatingSystem.IsLinux() ? TargetOS.Linux : TargetOS.Unknown;
}
