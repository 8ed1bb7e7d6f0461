using System.Threading.Tasks;

using RhinoCodeEditor.Commands;

namespace RhinoCodeEditor.Editor.Commands;
/// <summary>
/// Represents a command that can be bound to a control.
/// </summary>
abstract class BoundCommand : BaseCommand {

    /// <summary>
    /// Asynchronously executes the command with its bound arguments using the provided RCE instance.
    /// </summary>
    /// <param name="rce">The RCE instance to execute the command with.</param>
    /// <param name="args"><see cref="CommandArgs"/></param>
    /// <returns>A task representing the asynchronous operation.</returns>
    public abstract Task ExecuteWithArgs(RCE rce, CommandArgs args);

    /// <summary>
    /// Runs with the active code as the argument, or with null when no code is active.
    /// </summary>
    public override Task ExecuteWith(RCE rce) =>
        ExecuteWithArgs(rce, new CommandArgs(rce.ActiveState.ActiveCode?.Code));
}
