/*
 * An undoable action for a toggle command: Redo and Undo both execute the same command again,
 * since running a toggle a second time reverses it.
 */
using System.Threading.Tasks;

namespace RhinoCodeEditor.Editor.Commands
{
    class ToggleCommandAction : CommandAction<BaseCommand>
    {
        public ToggleCommandAction(BaseCommand command, ActionIdentity identity) : base(command, identity)
        {
        }

        public ToggleCommandAction(BaseCommand command, string name) : base(command, new ActionIdentity(name))
        {
        }

        public override async Task Redo(RCE rce)
        {
            // rce.Actions is switched off while the command runs and back on once it completes.
            rce.Actions.Enabled = false;

            await rce.ActiveCommands.Execute(m_command);

            rce.Actions.Enabled = true;
        }

        public override async Task Undo(RCE rce)
        {
            rce.Actions.Enabled = false;

            await rce.ActiveCommands.Execute(m_command);

            rce.Actions.Enabled = true;
        }
    }
}
