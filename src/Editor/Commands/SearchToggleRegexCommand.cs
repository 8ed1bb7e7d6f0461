/*
 * Toggles regular-expression matching in the search panel by deriving criteria with the flag
 * flipped and applying them. Highlighted mirrors the regex flag, and no undo entry is recorded. A
 * failure both marks the search tray as in error and shows a notification.
 */
using System.Threading.Tasks;
using Rhino.Runtime.Code.Text;
using Rhino.UI;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.toggleRegex", Eto.Forms.Keys.None, true, true)]
    internal sealed class SearchToggleRegexCommand : WithCodeCommand
    {
        public SearchToggleRegexCommand() : base()
        {
            Title = Localization.LocalizeString("Toggle Regular Expressions (Search Panel)", 419);
            Description = Localization.LocalizeString("Toggle using regular expressions in search panel", 420);
        }

        public override Task ExecuteWith(RCE rce)
        {
            var current = rce.ActiveState.ActiveSearchCriteria; // will not be modified here
            // A false return leaves the criteria as they were and takes the error path.
            if (current.TryWithRegex(!current.IsRegex, out var criteria))
            {
                rce.ActiveState.SetSearchCriteria(criteria, true);
                Highlighted = rce.ActiveState.ActiveSearchCriteria.IsRegex;
            }
            else
            {
                // Unlike the other search toggles, failure here also puts the search tray into its
                // error display.
                rce.Browser.Search.ShowError();
                rce.NotifyError(Localization.LocalizeString("Regular Expression is invalid for search term", 654));
            }

            return Task.CompletedTask;
        }

        public override void UpdateState(RCE rce)
        {
            base.UpdateState(rce);
            // While debugging the command stays enabled regardless of the base state.
            Enabled |= rce.ActiveState.CurrentState == EditorState.DebuggingCode;
            Highlighted = rce.ActiveState.ActiveSearchCriteria.IsRegex;
        }
    }
}
