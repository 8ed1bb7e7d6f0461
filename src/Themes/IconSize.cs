/*
 * Icon size choices: Source is 0, then Default, Compact and Menu count up from it.
 */
namespace RhinoCodeEditor.Themes;

public enum IconSize
{
    Source = 0,
    Default,
    Compact,
    Menu
}
