/*
 * Cuts the selected text in the active script's editor. With no UpdateState override, availability
 * is whatever the base command class computes.
 */
using Eto.Forms;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Commands;
using static Rhino.UI.Localization;
using System.Threading.Tasks;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.cutSelected", Keys.X, true, false)]
    sealed class SelectedCutCommand : WithCodeCommand
    {
        public SelectedCutCommand()
        {
            Title = LocalizeString("Cut", 178);
            Description = LocalizeString("Cut selected text", 179);
        }

        #region Overrides

        public override Task ExecuteWith(RCE rce)
        {
            // The call names no code, so it acts on whatever the editors collection treats as
            // current.
            rce.Codes.Editors.CutSelected();
            return Task.CompletedTask;
        }

        #endregion
    }
}
