/*
 * Command that closes every tab except the active one, asking to save unsaved scripts. It uses the
 * shared close-all routine with keepActive set to true and is disabled while a preview is open.
 */
using Rhino.UI;
using RhinoCodeEditor.Attributes;
using Eto.Forms;
namespace RhinoCodeEditor.Editor.Commands
{
	[CommandId("editor.closeOtherCodes", Keys.None)]
	sealed class CodeCloseOtherCommand : WithCodeCommand
	{
		#region Methods

		public CodeCloseOtherCommand()
		{
			Title = Localization.LocalizeString("Close Others", 629);
			Description = Localization.LocalizeString("Close all open tabs other than active tab", 630);
		}

		public override Task ExecuteWith(RCE rce)
		{
			return CodeCloseCommand.PromptSaveCloseAllAsync(rce, true);
		}

		public override void UpdateState(RCE rce)
		{
			base.UpdateState(rce);

			Enabled &= !rce.ActiveState.HasPreview;
		}

		#endregion
	}
}
