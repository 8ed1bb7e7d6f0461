/*
 * An undoable action without a bound command that carries the GUID of the code it concerns;
 * passing a name instead of an identity generates a fresh identity GUID.
 */
using System;
using Rhino.Runtime.Code;

namespace RhinoCodeEditor.Editor.Commands
{
    abstract class CodeCommandAction : CommandAction, ICodeCommandAction
    {
        public Guid CodeId { get; }

        protected CodeCommandAction(ActionIdentity identity, Guid codeId) : base(identity)
        {
            CodeId = codeId;
        }

        protected CodeCommandAction(string name, Guid codeId) : base(new ActionIdentity(name))
        {
            CodeId = codeId;
        }
    }
}
