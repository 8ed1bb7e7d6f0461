/*
 * Toggles whether search and replace cover only the active script or all open scripts. It derives
 * new criteria with the flag flipped and applies them, or reports an error when the current term
 * cannot take the change. Highlighted reflects searching all scripts. No undo entry is recorded.
 */
using System.Threading.Tasks;
using Rhino.Runtime.Code.Text;
using Rhino.UI;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.toggleActiveOnly", Eto.Forms.Keys.None, true, true)]
    internal sealed class SearchToggleActiveOnlyCommand : WithCodeCommand
    {
        public SearchToggleActiveOnlyCommand() : base()
        {
            Title = Localization.LocalizeString("Toggle Search Active or All Scripts", 254);
            Description = Localization.LocalizeString("Toggle search and replace in active script or all open scripts", 257);
        }

        public override Task ExecuteWith(RCE rce)
        {
            var current = rce.ActiveState.ActiveSearchCriteria; // will not be modified here
            // The flag is flipped from its current value. A false return leaves the criteria
            // untouched and shows an error notification.
            if (current.TryWithActiveScriptOnly(!current.IsActiveScriptOnly, out var criteria))
            {
                rce.ActiveState.SetSearchCriteria(criteria, true);
                // Highlight is inverted: the button is lit when the search covers all scripts.
                Highlighted = !rce.ActiveState.ActiveSearchCriteria.IsActiveScriptOnly;
            }
            else
            {
                rce.NotifyError(Localization.LocalizeString("Search Active is invalid for search term", 618));
            }

            return Task.CompletedTask;
        }

        public override void UpdateState(RCE rce)
        {
            base.UpdateState(rce);
            // |= keeps the command enabled while debugging, even when the base state would disable
            // it.
            Enabled |= rce.ActiveState.CurrentState == EditorState.DebuggingCode;
            Highlighted = !rce.ActiveState.ActiveSearchCriteria.IsActiveScriptOnly;
        }
    }
}
