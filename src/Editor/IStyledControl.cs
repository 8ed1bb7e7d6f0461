namespace RhinoCodeEditor.Editor;

/// <summary>
/// Provides the API for controls that want to observe <see cref="RCE.Style.CurrentChange"/>.
/// Call <see cref="UpdateStyle(RCE)"/> only when <c>CurrentChange</c> is not <c>null</c>
/// and when <c>CurrentChange.Scope</c> is set to the specified compound <see cref="StyleScope"/> values.
/// </summary>
internal interface IStyledControl
{
    /// <summary>
    /// Gets the scope for the implementing <see cref="Control"/> class.
    /// </summary>
    StyleScope StyleScope { get; }

    /// <summary>
    /// Called when <see cref="RhinoCodeEditor.Editor.IStyle.TriggerProperty"/> change events are triggered.
    /// </summary>
    /// <param name="rce">An instance of <see cref="RhinoCodeEditor.RCE"/>.</param>
    void UpdateStyle(RCE rce);
}
