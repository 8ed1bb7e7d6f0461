namespace RhinoCodeEditor.Editor;

/// <summary>
/// Provides the API for controls that want to observe <see cref="RhinoCodeEditor.Editor.IState.CurrentChange"/>.
/// Call <see cref="UpdateState(RCE)"/> only when <c>CurrentChange</c> is not <c>null</c>
/// and when <c>CurrentChange.Scope</c> is set to the specified compound <see cref="StateScope"/> values.
/// </summary>
internal interface IStatedControl
{
    /// <summary>
    /// Gets the scope for the implementing <see cref="Control"/> class.
    /// </summary>
    StateScope StateScope { get; }

    /// <summary>
    /// Called when <see cref="RhinoCodeEditor.Editor.IState.TriggerProperty"/> change events are triggered.
    /// </summary>
    /// <param name="rce">An instance of <see cref="RhinoCodeEditor.RCE"/>.</param>
    void UpdateState(RCE rce);
}
