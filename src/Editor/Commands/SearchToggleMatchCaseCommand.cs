/*
 * Toggles case-sensitive matching in the search panel by deriving criteria with the flag flipped
 * and applying them. If the current term cannot take the change, it shows an error. Highlighted
 * mirrors the case-sensitive flag, and no undo entry is recorded.
 */
using System.Threading.Tasks;
using Rhino.Runtime.Code.Text;
using Rhino.UI;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.toggleMatchCase", Eto.Forms.Keys.None, true, true)]
    internal sealed class SearchToggleMatchCaseCommand : WithCodeCommand
    {
        public SearchToggleMatchCaseCommand() : base()
        {
            Title = Localization.LocalizeString("Toggle Match Case (Search Panel)", 381);
            Description = Localization.LocalizeString("Toggle matching case in search panel", 417);
        }

        public override Task ExecuteWith(RCE rce)
        {
            var current = rce.ActiveState.ActiveSearchCriteria; // will not be modified here
            // A false return means the flipped criteria could not be built, so the current
            // criteria remain in force.
            if (current.TryWithCaseSensitive(!current.IsCaseSensitive, out var criteria))
            {
                rce.ActiveState.SetSearchCriteria(criteria, true);
                // Read back from the active state after setting, so the highlight shows the
                // applied value.
                Highlighted = rce.ActiveState.ActiveSearchCriteria.IsCaseSensitive;
            }
            else
            {
                rce.NotifyError(Localization.LocalizeString("Match Case is invalid for search term", 653));
            }

            return Task.CompletedTask;
        }
        
        public override void UpdateState(RCE rce)
        {
            base.UpdateState(rce);
            // Enabled is forced on while debugging, and otherwise follows the base result.
            Enabled |= rce.ActiveState.CurrentState == EditorState.DebuggingCode;
            Highlighted = rce.ActiveState.ActiveSearchCriteria.IsCaseSensitive;
        }
    }
}
