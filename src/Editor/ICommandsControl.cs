namespace RhinoCodeEditor.Editor;

/// <summary>
/// Provides the API for controls that want to observe <see cref="RhinoCodeEditor.Editor.ICommands.CurrentChange"/>.
/// Call <see cref="UpdateCommands(RCE)"/> only when <c>CurrentChange</c> is not <c>null</c>
/// and when <c>CurrentChange.Scope</c> is set to the specified compound <see cref="CommandScope"/> values.
/// </summary>
internal interface ICommandsControl
{
    /// <summary>
    /// Gets the scope for the implementing <see cref="Control"/> class.
    /// </summary>
    CommandsScope CommandScope { get; }

    /// <summary>
    /// Called when <see cref="RhinoCodeEditor.Editor.ICommands.TriggerProperty"/> change events are triggered.
    /// </summary>
    /// <param name="rce">An instance of <see cref="RhinoCodeEditor.RCE"/>.</param>
    void UpdateCommands(RCE rce);
}
