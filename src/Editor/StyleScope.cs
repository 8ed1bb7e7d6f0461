namespace RhinoCodeEditor.Editor;

/// <summary>
/// Represents the scope of active <see cref="RhinoCodeEditor.Themes.Theme"/> to a <see cref="Control"/> subclass that changes styling.
/// </summary>
[Flags]
internal enum StyleScope : ulong
{
    /// <summary>
    /// Any is 0xFF and covers Theme, Window and ControlBoard plus five spare bits.
    /// </summary>
    None = 0,
    Any = 0xFF,

    /// <summary>
    /// Changes to the instance of <see cref="RhinoCodeEditor.Themes.Theme"/> were made.
    /// </summary>
    Theme = 1 << 0,

    /// <summary>
    /// Changes to the instance of <see cref="WorkspaceEditorWindow"/> was made.
    /// </summary>
    Window = 1 << 1,

    /// <summary>
    /// Changes to the instance of <see cref="IControlBoard"/> was made.
    /// </summary>
    ControlBoard = 1 << 2,

    // Scopes of the controls that listen to styles.
    Editor = Any,
    Branding = Theme | ControlBoard,
}
