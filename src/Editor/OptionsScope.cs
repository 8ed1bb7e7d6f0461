namespace RhinoCodeEditor.Editor;

/// <summary>
/// Represents the scope of options on <see cref="ICommand"/> edit actions.
/// </summary>
[Flags]
internal enum OptionsScope : ulong
{
    /// <summary>
    /// Any is 0xFF, so it covers the three defined bits 1, 2 and 4 plus five spare bits.
    /// </summary>
    None = 0,
    Any = 0xFF,

    /// <summary>
    /// <see cref="Editing"/> property changed.
    /// </summary>
    EditingOptions = 1 << 0,

    /// <summary>
    /// <see cref="Editing.Editor"/> property changed.
    /// </summary>
    EditorOptions = 1 << 1,

    /// <summary>
    /// <see cref="Layout"/> property changed.
    /// </summary>
    LayoutOptions = 1 << 2,

    // Scopes of the controls that listen to options.
    App = Any,
    Editor = Any,
    Prompts = EditingOptions,
    Branding = EditorOptions,
    Console = LayoutOptions,
}
