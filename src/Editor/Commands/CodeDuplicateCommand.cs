/*
 * Command that opens a clone of the active script as a new code with default add options. Nothing
 * happens without an active code, and the command is disabled while a preview is open.
 */
using Rhino.UI;
using RhinoCodeEditor.Attributes;
using Eto.Forms;
namespace RhinoCodeEditor.Editor.Commands
{
	[CommandId("editor.duplicateCode", Keys.None)]
	sealed class CodeDuplicateCommand : WithCodeCommand
	{
		#region Methods

		public CodeDuplicateCommand()
		{
			Title = Localization.LocalizeString("Duplicate", 248);
			Description = Localization.LocalizeString("Duplicate active script as new", 249);
		}

		public override Task ExecuteWith(RCE rce)
		{
			var state = rce.ActiveState;
			if (state.ActiveCode is IStateCode state_code)
			{
				// The clone is taken of the unwrapped Code, not of the state wrapper around it.
				state.AddCode(state_code.Code.Clone(), AddOptions.Default);
			}
			return Task.CompletedTask;
		}

		public override void UpdateState(RCE rce)
		{
			base.UpdateState(rce);

			Enabled &= !rce.ActiveState.HasPreview;
		}

		#endregion
	}
}
