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
    public static string Directory => s_directory ?? DefaultDirectory;

    /// <summary>
    /// The root folder when the user set none: the RHINOCODE_ROOT setting, else ~/.rhinocode.
    /// </summary>
    public static string DefaultDirectory => Environment.GetEnvironmentVariable(RootVariable) is { Length: > 0 } root ? root : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".rhinocode");

    /// <summary>
    /// The root folder the user set (the host's settings of the runtime's plug-in, key "RootPath"),
    /// read at the start.
    /// </summary>
    static string s_directory;

    static readonly Guid s_pluginId = new("c9cba87a-23ce-4f15-a918-97645c05cde7");

    public static TargetOS TargetOS =>
        OperatingSystem.IsWindows() ? TargetOS.Windows :
        OperatingSystem.IsMacOS() ? TargetOS.Mac :
        OperatingSystem.IsLinux() ? TargetOS.Linux : TargetOS.Unknown;

    /// <summary>
    /// Starts the runtime for a host: loads the languages, which then report ready.
    /// </summary>
    public static void Start()
    {
        s_directory = Rhino.PersistentSettings.FromPlugInId(s_pluginId).TryGetString("RootPath", out var root) && !string.IsNullOrEmpty(root) ? root : null;
        StartLanguages();
    }

    static partial void StartLanguages();
}
