namespace RhinoCodeEditor.Editor;

/// <summary>
/// Each flag corresponds to the StyleScope bit of the same name.
/// </summary>
internal interface IStyleChange : IPropertyChange<StyleScope>
{
    /// <summary>
    /// The internal context the change occured on as reported by the system.
    /// </summary>
    Guid Id { get; }

    /// <summary>
    /// Theme changed
    /// </summary>
    bool ThemeChanged { get; }

    /// <summary>
    /// Window changed
    /// </summary>
    bool WindowChanged { get; }

    /// <summary>
    /// Controls changed
    /// </summary>
    bool ControlBoardChanged { get; }
}
