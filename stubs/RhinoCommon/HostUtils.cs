// Stand-in for the host's runtime utilities (Rhino.Runtime.HostUtils): dark mode comes from the
// setting RHINO_DARK_MODE (an environment variable, "1" or "true").
namespace Rhino.Runtime;

public static class HostUtils
{
    public static bool RunningInDarkMode
    {
        get
        {
            var value = Environment.GetEnvironmentVariable("RHINO_DARK_MODE");
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
