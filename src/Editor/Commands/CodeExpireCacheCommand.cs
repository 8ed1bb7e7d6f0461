/*
 * Command that tells the active script to expire its compile cache. The null-conditional calls
 * make it do nothing when there is no active code, and it is disabled during a preview.
 */
using Rhino.UI;
using RhinoCodeEditor.Attributes;
namespace RhinoCodeEditor.Editor.Commands
{
	[CommandId("editor.expireCodeCache")]
	sealed class CodeExpireCacheCommand : WithCodeCommand
	{
		#region Methods

		public CodeExpireCacheCommand()
		{
			Title = Localization.LocalizeString("Expire Code Cache", 354);
			Description = Localization.LocalizeString("Expired current code's compile cache", 396);
		}

		public override Task ExecuteWith(RCE rce)
		{
			var code = rce.ActiveState.ActiveCode?.Code;
			code?.ExpireCache();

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
