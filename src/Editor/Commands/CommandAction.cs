/*
 * Base for undoable editor actions: each carries an ActionIdentity and implements Redo and Undo as
 * asynchronous operations against the editor instance.
 */
using System.Threading.Tasks;

namespace RhinoCodeEditor.Editor.Commands
{
    abstract class CommandAction : ICommandAction
    {
        public ActionIdentity Id { get; protected set; }

        public CommandAction(ActionIdentity identity)
        {
            Id = identity;
        }

        public CommandAction(string name)
        {
            Id = new ActionIdentity(name);
        }

        public abstract Task Redo(RCE rce);
        public abstract Task Undo(RCE rce);
    }
}
