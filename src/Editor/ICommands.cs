using BaseCommand = RhinoCodeEditor.Editor.Commands.BaseCommand;
using System.ComponentModel;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.Editor.Commands;

namespace RhinoCodeEditor.Editor;

/// <summary>
/// Provides the API to bind shortcuts to <see cref="BaseCommand"/> edit actions.
/// </summary>
internal interface ICommands : IProperty<CommandsScope, ICommandsChange>, INotifyPropertyChanged, IDisposable, IEnumerable<BaseCommand>
{
    IEnumerable<BaseCommand> QueryActive<TCommand>() where TCommand : BaseCommand;

    IEnumerable<BaseCommand> Query<TCommand>() where TCommand : BaseCommand;

    TCommand? Find<TCommand>() where TCommand : BaseCommand;

    /// <summary>
    /// Returns null when no command matches the id.
    /// </summary>
    BaseCommand? Find(string commandId);

    /// <summary>
    /// Execution is asynchronous; await the task to observe completion or failure.
    /// </summary>
    Task Execute<TCommand>() where TCommand : BaseCommand;

    Task Execute(string commandId);

    Task Execute(BaseCommand command);

    void Attach(BaseCommand command);

    void Detach(BaseCommand command);

    /// <summary>
    /// Binds the given command instance to the given id.
    /// </summary>
    void BindCommand(string commandId, BoundCommand boundCommand);

    /// <summary>
    /// Unbinds the boudn instance from the given command instance id.
    /// </summary>
    void UnbindCommand(string commandId);

    /// <summary>
    /// Removes all the bound shortcuts.
    /// </summary>
    void ClearBindings();
}
