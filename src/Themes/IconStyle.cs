namespace RhinoCodeEditor.Themes;

[Flags]
public enum IconStyle
{
    /// <summary>
    /// Highlighted is bit 0, Active bit 1, Link bit 2, Selected bit 3, Hover bit 8 and Disabled
    /// bit 9; for example, Hover | Disabled is 768.
    /// </summary>
    Default = 0,

    Highlighted = 1 << 0,
    Active = 1 << 1,
    Link = 1 << 2,
    Selected = 1 << 3,
    Hover = 1 << 8,
    Disabled = 1 << 9,
}
