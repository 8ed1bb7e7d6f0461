/*
 * An undoable action that keeps a reference to the command it operates on, available to subclasses
 * as m_command for their Redo and Undo.
 */
namespace RhinoCodeEditor.Editor.Commands
{
    abstract class CommandAction<TCommand> : CommandAction where TCommand : BaseCommand
    {
        protected readonly TCommand m_command;

        public CommandAction(TCommand command, ActionIdentity identity) : base(identity)
        {
            m_command = command;
        }

        public CommandAction(TCommand command, string name) : base(name)
        {
            m_command = command;
        }
    }
}
