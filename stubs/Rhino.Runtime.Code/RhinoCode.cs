// Stand-in for the host's code runtime (Rhino.Runtime.Code.RhinoCode): the runtime's entry point
// with its registries, logger and root folder.
using Rhino.Runtime.Code.Logging;

namespace Rhino.Runtime.Code;

public static partial class RhinoCode
{
    /// <summary>
    /// The setting that moves the runtime's root folder (an environment variable).
    /// </summary>
    public const string RootVariable = "RHINOCODE_ROOT";

    public static Uri Base { get; } = new("rhinocode:///");

    public static Logger Logger { get; } = new();

    /// <summary>
    /// The runtime's root folder: languages' environments, stage copies and the editor's settings
    /// live under it.
    /// </summary>
    public static string Directory => Environment.GetEnvironmentVariable(RootVariable) is { Length: > 0 } root ? root : DefaultDirectory;

    public static string DefaultDirectory => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".rhinocode");

    public static TargetOS TargetOS =>
        OperatingSystem.IsWindows() ? TargetOS.Windows :
        OperatingSystem.IsMacOS() ? TargetOS.Mac :
        OperatingSystem.IsLinux() ? TargetOS.Linux : TargetOS.Unknown;

    /// <summary>
    /// Starts the runtime for a host: loads the languages, which then report ready.
    /// </summary>
    public static void Start() => StartLanguages();

    static partial void StartLanguages();
}
