/*
 * Toggles whole-word matching in the search panel by deriving criteria with the flag flipped and
 * applying them. If the current term cannot take the change, it reports an error. Highlighted
 * mirrors the whole-word flag, and no undo entry is recorded.
 */
using System.Threading.Tasks;
using Rhino.Runtime.Code.Text;
using Rhino.UI;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.toggleWholeWord", Eto.Forms.Keys.None, true, true)]
    internal sealed class SearchToggleWholeCommand : WithCodeCommand
    {
        public SearchToggleWholeCommand() : base()
        {
            Title = Localization.LocalizeString("Toggle Match Whole Word (Search Panel)", 258);
            Description = Localization.LocalizeString("Toggle matching whole word in search panel", 273);
        }

        public override Task ExecuteWith(RCE rce)
        {
            var current = rce.ActiveState.ActiveSearchCriteria; // will not be modified here
            // The flag is flipped relative to the current criteria. On failure nothing is applied.
            if (current.TryWithWholeWord(!current.IsWholeWord, out var criteria))
            {
                rce.ActiveState.SetSearchCriteria(criteria, true);
                Highlighted = rce.ActiveState.ActiveSearchCriteria.IsWholeWord;
            }
            else
            {
                rce.NotifyError(Localization.LocalizeString("Whole Word is invalid for search term", 726));
            }

            return Task.CompletedTask;
        }

        public override void UpdateState(RCE rce)
        {
            base.UpdateState(rce);
            // |= keeps the toggle enabled during debugging even if the base state says otherwise.
            Enabled |= rce.ActiveState.CurrentState == EditorState.DebuggingCode;
            Highlighted = rce.ActiveState.ActiveSearchCriteria.IsWholeWord;
        }
    }
}
