/*
 * Clears the search term of the active explorer panel. ExecuteWith asks the current criteria for a
 * copy without a search and applies it only when TryWithNoSearch succeeds. UpdateState keeps the
 * command enabled only while the current term differs from the one in ExplorerTrayCriteria.None.
 */
using Rhino.UI;
using RhinoCodeEditor.Attributes;
using System.Threading.Tasks;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.clearExplorerSearch")]
    internal sealed class ExplorerClearSearchCommand : WithInitCommand
    {
        public ExplorerClearSearchCommand()
        {
            Title = Localization.LocalizeString("Clear Explorer Search", 727);
            Description = Localization.LocalizeString("Clear search in active explorer panel", 728);
        }
        public override Task ExecuteWith(RCE rce)
        {
            if (rce.ActiveState.ActiveExplorerSearchCriteria.TryWithNoSearch(out var criteria))
                rce.ActiveState.SetExplorerSearchCriteria(criteria);
            return Task.CompletedTask;
        }
        public override void UpdateState(RCE rce)
        {
            base.UpdateState(rce);
            // This keeps the base result from WithInitCommand and also disables the command once
            // the term already matches the empty criteria's term.
            Enabled = Enabled && rce.ActiveState.ActiveExplorerSearchCriteria.SearchTerm != ExplorerTrayCriteria.None.SearchTerm;
        }
    }
}
