/*
 * Offers the workspace's recently opened scripts as a pick list, each wrapped in a command that
 * opens that script. The command disables itself when the recent list is empty.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Eto.Forms;
using RhinoCodeEditor.Attributes;
using static Rhino.UI.Localization;

namespace RhinoCodeEditor.Editor.Commands
{
  [CommandId("editor.openRecentCode", Keys.Shift | Keys.T, true, true)]
  sealed class CodeOpenRecentCommand : WithEditorReadyNotEmbeddedCommand
  {
    public CodeOpenRecentCommand()
    {
      Title = LocalizeString("Open Recent", 266);
      Description = LocalizeString("Open recently opened script",
        267);
    }

    public override async Task ExecuteWith(RCE rce)
    {
      IEnumerable<CodeOpenTargetCodeCommand> recentCommands =
        rce.ActiveState.Workspace.RecentCodes
          .Select(rc => new CodeOpenTargetCodeCommand(rc));
      await rce.PromptPickDynamicCommandAsync(recentCommands);
    }

    public override void UpdateState(RCE rce)
    {
      base.UpdateState(rce);
      // The recent list is checked on every state update, in addition to the base rules.
      Enabled = Enabled && rce.ActiveState.Workspace.RecentCodes.Any();
    }
  }
}
