/*
 * Pastes clipboard text into the active script's editor through the editors collection and returns
 * a completed task. Availability is inherited unchanged from the base class.
 */
using Eto.Forms;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Commands; 
using System.Threading.Tasks;
using static Rhino.UI.Localization;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.pasteClipboard", Keys.V, true, false)]
    sealed class SelectedPasteCommand : WithCodeCommand
    {
        public SelectedPasteCommand()
        {
            Title = LocalizeString("Paste", 180);
            Description = LocalizeString("Paste clipboard text", 181);
        }

        #region Overrides

        public override Task ExecuteWith(RCE rce)
        {
            // Takes no code argument, unlike the transform and unfold commands, which pass the
            // active code explicitly.
            rce.Codes.Editors.PasteSelected();
            return Task.CompletedTask;
        }

        #endregion
    }
}
