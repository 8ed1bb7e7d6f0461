/*
 * Command that closes every open script tab, asking to save each unsaved one. It delegates to the
 * shared close-all routine with keepActive set to false.
 */
using Rhino.UI;
using RhinoCodeEditor.Attributes;
namespace RhinoCodeEditor.Editor.Commands
{
	[CommandId("editor.closeAllCodes")]
	sealed class CodeCloseAllCommand : WithCodeCommand
	{
		#region Methods

		public CodeCloseAllCommand()
		{
			Title = Localization.LocalizeString("Close All", 625);
			Description = Localization.LocalizeString("Close all open tabs", 626);
		}

		public override Task ExecuteWith(RCE rce)
		{
			return CodeCloseCommand.PromptSaveCloseAllAsync(rce, false);
		}

		public override void UpdateState(RCE rce)
		{
			base.UpdateState(rce);

			// Disabled while a preview is shown, or when the editor was launched embedded.
			Enabled &= !rce.ActiveState.HasPreview && !rce.LaunchOptions.Embedded;
		}

		#endregion
	}
}
