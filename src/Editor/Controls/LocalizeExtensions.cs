using Rhino.UI;

namespace RhinoCodeEditor.Editor.Controls;

internal static class LocalizeExtensions
{
    /// <summary>
    /// The host's text for an English label or message.
    /// </summary>
    public static string Localize(this string english) => Localization.LocalizeString(english, 0);
}
