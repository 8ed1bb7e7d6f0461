// Stand-in for the host's UI library (Rhino.UI): localisation gives the English text back.
namespace Rhino.UI;

public static class Localization
{
    public static string LocalizeString(string english, int contextId) => english;
}
