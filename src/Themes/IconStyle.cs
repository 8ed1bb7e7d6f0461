namespace RhinoCodeEditor.Themes;

[Flags]
public enum IconStyle
{
    /// <summary>
    /// Highlighted is bit 0, Hover bit 8 and Disabled bit 9; for example, Hover | Disabled is 768.
    /// </summary>
    Default = 0,

    Highlighted = 1 << 0,
    Hover = 1 << 8,
    Disabled = 1 << 9,
}
