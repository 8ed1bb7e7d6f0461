/*
 * Clears the active search and replace criteria as an undoable step. Execute derives the cleared
 * criteria from the current ones and pushes an action holding the previous criteria. Undo restores
 * those criteria, and redo sets the empty criteria. The command is enabled only while a search
 * term other than the empty one is set.
 */
using System.Threading.Tasks;
using Rhino.Runtime.Code.Text;
using Rhino.UI;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.clearSearch", Eto.Forms.Keys.None, true, true)]
    internal sealed class SearchClearCommand : WithInitCommand
    {
        /// <summary>
        /// Holds the criteria that were active before clearing so they can be restored on undo.
        /// </summary>
        private sealed class Action : CommandAction
        {
            private readonly SearchTrayCriteria _criteria;

            public Action(SearchTrayCriteria criteria)
                : base(s_name)
            {
                _criteria = criteria;
            }

            public override Task Redo(RCE rce)
            {
                // Redo sets SearchTrayCriteria.None directly, rather than the criteria that
                // TryWithNoSearchReplace produced during Execute.
                rce.ActiveState.SetSearchCriteria(SearchTrayCriteria.None, true);

                return Task.CompletedTask;
            }

            public override Task Undo(RCE rce)
            {
                rce.ActiveState.SetSearchCriteria(_criteria, true);

                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Used both as the command title and as the label of its undo entry.
        /// </summary>
        private static readonly string s_name = Localization.LocalizeString("Clear Search", 100);

        public SearchClearCommand() : base()
        {
            Title = s_name;
            Description = Localization.LocalizeString("Clear search results", 101);
        }

        public override Task ExecuteWith(RCE rce)
        {
            var current = rce.ActiveState.ActiveSearchCriteria; // will not be modified here
            // When no cleared criteria can be derived, nothing changes and no undo entry is
            // pushed.
            if (current.TryWithNoSearchReplace(out var criteria))
            {
                rce.ActiveState.SetSearchCriteria(criteria, true);
                rce.Actions.Push(new Action(current));
            }

            return Task.CompletedTask;
        }
        
        public override void UpdateState(RCE rce)
        {
            base.UpdateState(rce);
            // Compares only the search term with the term of the empty criteria; the other flags
            // are not considered.
            Enabled &= rce.ActiveState.ActiveSearchCriteria.SearchTerm != SearchTrayCriteria.None.SearchTerm;
        }
    }
}
