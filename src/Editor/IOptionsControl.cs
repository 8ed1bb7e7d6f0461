namespace RhinoCodeEditor.Editor;

/// <summary>
/// Provides the API for controls that want to observe <see cref="RhinoCodeEditor.Editor.IOptions.CurrentChange"/>.
/// Call <see cref="UpdateOptions(RCE)"/> only when <c>CurrentChange</c> is not <c>null</c>
/// and when <c>CurrentChange.Scope</c> is set to the specified compound <see cref="OptionsScope"/> values.
/// </summary>
internal interface IOptionsControl
{
    /// <summary>
    /// Gets the scope for the implementing <see cref="Control"/> class.
    /// </summary>
    OptionsScope OptionsScope { get; }

    /// <summary>
    /// Called when <see cref="RhinoCodeEditor.Editor.IOptions.TriggerProperty"/> change events are triggered.
    /// </summary>
    /// <param name="rce">An instance of <see cref="RhinoCodeEditor.RCE"/>.</param>
    void UpdateOptions(RCE rce);
}
