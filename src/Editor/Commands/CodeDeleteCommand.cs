/*
 * Deletes the active script's file from its storage site after a confirmation, then removes it
 * from the editor. Read-only storage only produces a warning, and a code without a uri or without
 * a matching site ends quietly.
 */
using Rhino.Runtime.Code;
using Rhino.UI;
using RhinoCodeEditor.Attributes;
using Eto.Forms;
namespace RhinoCodeEditor.Editor.Commands
{
	[CommandId("editor.deleteCode", Keys.None)]
	sealed class CodeDeleteCommand : WithCodeWriteCommand
	{
		#region Methods

		public CodeDeleteCommand()
		{
			Title = Localization.LocalizeString("Delete", 243);
			Description = Localization.LocalizeString("Delete active script", 244);
		}

		public override Task ExecuteWith(RCE rce)
		{
			if (rce.ActiveState.ActiveCode is IStateCode block)
			{
				var code = block.Code; // Un-wrap.
				var storage = code.Storage;
				if (storage.IsReadOnly)
				{
					rce.NotifyWarning(
						Localization.LocalizeString("Script storage is read-only", 245));
					return Task.CompletedTask;
				}

				var uri = code.Uri;
				if (uri is null)
					return Task.CompletedTask;

				var result = rce.PromptQuestion(
					string.Format(Localization.LocalizeString("Are you sure you want to delete \"{0}\"?", 246),
					code.Title), MessageBoxType.Question);
				if (result == DialogResult.Yes)
				{
					// The site is looked up from the storage's uri, while the code's own uri is
					// what gets deleted. If no site matches, nothing happens and no message is
					// shown.
					var site = RhinoCode.StorageSites.OfUri(storage.Uri).FirstOrDefault();
					if (site is not null)
					{
						try
						{
							// RemoveCode runs only after Delete returns, so a failed delete leaves
							// the tab open and an error is reported instead.
							site.Delete(uri);

							// We remove the code directly.
							rce.ActiveState.RemoveCode(code.Id);
						}
						catch (Exception error)
						{
							RhinoCode.Logger.Error($"Error deleting file {uri}| {error}");
							rce.NotifyError(Localization.LocalizeString("Error deleting file", 247));
						}
					}
				}
			}

			return Task.CompletedTask;
		}

		#endregion
	}
}
