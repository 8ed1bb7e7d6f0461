/*
 * An undoable action bound to a command that also records the GUID of the code it applies to,
 * exposed through ICodeCommandAction; the name overload creates a new ActionIdentity per instance.
 */
using System;
using Rhino.Runtime.Code;

namespace RhinoCodeEditor.Editor.Commands
{
    abstract class CodeCommandAction<TCommand> : CommandAction<TCommand>, ICodeCommandAction where TCommand : BaseCommand
    {
        public Guid CodeId { get; }

        protected CodeCommandAction(TCommand command, ActionIdentity identity, Guid codeId) : base(command, identity)
        {
            CodeId = codeId;
        }

        protected CodeCommandAction(TCommand command, string name, Guid codeId) : base(command, new ActionIdentity(name))
        {
            CodeId = codeId;
        }
    }
}
