/*
 * Command that empties the workspace's list of recently opened scripts after a yes/no
 * confirmation. It is available in any editor state.
 */
using Rhino.UI;
using RhinoCodeEditor.Attributes;
using Eto.Forms;
namespace RhinoCodeEditor.Editor.Commands
{
	[CommandId("editor.clearRecentCodes", Keys.None)]
	sealed class CodeClearRecentsCommand : WithEditorReadyNotEmbeddedCommand
	{
		#region Methods

		public CodeClearRecentsCommand()
		{
			Title = Localization.LocalizeString("Clear Recents", 239);
			Description = Localization.LocalizeString("Clear list of recently opened scripts", 240);
		}

		public override StateScope StateScope { get; protected set; } = Editor.StateScope.AnyEditor;

		public override Task ExecuteWith(RCE rce)
		{
			// Any answer other than Yes, including dismissing the box, leaves the list unchanged.
			if (rce.PromptQuestion(
				Localization.LocalizeString("Are you sure you want to clear recent codes?", 486),
				Eto.Forms.MessageBoxType.Question) == Eto.Forms.DialogResult.Yes)
			{
				rce.ActiveState.Workspace.RecentCodes.Clear();
			}
			return Task.CompletedTask;
		}

		public override void UpdateState(RCE rce)
		{
			base.UpdateState(rce);

			// Narrows the base enabled state so the command is greyed out while the recent list is
			// empty and there is nothing to clear.
			Enabled &= rce.ActiveState.Workspace.RecentCodes.Any();
		}

		#endregion
	}
}
