namespace RhinoCodeEditor.Editor;

/// <summary>
/// OptionsChanged covers all options; each narrower flag matches the OptionsScope bit of the same
/// name.
/// </summary>
internal interface IOptionsChange : IPropertyChange<OptionsScope>
{
    /// <summary>
    /// The internal context the change occured on as reported by the system.
    /// </summary>
    Guid Id { get; }

    /// <summary>
    /// All options have changed.
    /// </summary>
    bool OptionsChanged { get; }

    /// <summary>
    /// Editing options have changed.
    /// </summary>
    bool EditingOptionsChanged { get; }

    /// <summary>
    /// Editor options have changed.
    /// </summary>
    bool EditorOptionsChanged { get; }

    /// <summary>
    /// Layout options have changed.
    /// </summary>
    bool LayoutOptionsChanged { get; }
}
