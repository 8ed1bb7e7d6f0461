namespace RhinoCodeEditor.Editor;

/// <summary>
/// Read through ICommands.CurrentChange while a PropertyChanged call is in progress.
/// </summary>
internal interface ICommandsChange : IPropertyChange<CommandsScope>
{
    /// <summary>
    /// The internal context the change occured on as reported by the system.
    /// </summary>
    Guid Id { get; }

    bool CommandsChanged
    {
        get;
    }
}
