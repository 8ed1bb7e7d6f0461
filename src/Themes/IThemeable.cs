/*
 * Control that reapplies the current theme when UpdateTheme is called.
 */
namespace RhinoCodeEditor.Themes;

internal interface IThemeable
{
    void UpdateTheme();
}
