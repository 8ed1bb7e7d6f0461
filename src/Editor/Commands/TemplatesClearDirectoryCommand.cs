/*
 * Clears the templates directory and pushes a change-directory action from the old directory to
 * none, which makes the clear undoable.
 */
using System.Threading.Tasks;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.templatesClearDir", Eto.Forms.Keys.None, true, true)]
    internal sealed class TemplatesClearDirectoryCommand : WithEditorReadyNotEmbeddedCommand
    {
        public TemplatesClearDirectoryCommand() : base()
        {
            Title = Localization.LocalizeString("Clear Templates", 659);
            Description = Localization.LocalizeString("Clears explorer directories", 660);
        }

        public override Task ExecuteWith(RCE rce)
        {
            var current = rce.ActiveState.TemplatesDirectory;
            // Here the directory is set directly, so browser visibility is left unchanged. Redo
            // and undo of the pushed action go through SwitchTo, which also updates ShowBrowser.
            rce.ActiveState.TemplatesDirectory = null;
            // The action's label becomes the clear label because its redo target is null.
            rce.Actions.Push(new TemplatesChangeDirectoryCommand.Action(current, null));
            return Task.CompletedTask;
        }
    }
}
