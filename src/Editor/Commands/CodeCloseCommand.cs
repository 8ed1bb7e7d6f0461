/*
 * Closes scripts, asking to save unsaved ones first. The static helpers hold the save-then-close
 * flow that the close-all and close-others commands share: PromptSaveBeforeCloseAsync asks the
 * question and maps the answer to a Result, and the close routines remove a code only on
 * SaveSuccess or CloseSkipped. The command picks its target in this order: an explicit code id, an
 * open preview, the active unlocked code, and otherwise the editor itself. When a bound command is
 * present, it takes over closing a specific code.
 */
using Rhino.UI;
using Rhino.Runtime.Code;
using RhinoCodeEditor.Commands;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.Attributes;
using Eto.Forms;
namespace RhinoCodeEditor.Editor.Commands
{
	[CommandId("editor.closeCode", Keys.W)]
	sealed class CodeCloseCommand : WithCodeCommand, ICommandWithArgs<CodeIdArgs>
	{
		#region Types

		/// <summary>
		/// The save routine's result is cast directly into this enum, so the order and numeric
		/// values of these members must stay in step with it.
		/// </summary>
		public enum Result : int
		{
			SiteStorageCanceled = 0,
			SaveCanceled,
			SaveSuccess,
			CloseSkipped,
			CloseCanceled
		}

		public static async Task<Result> PromptSaveBeforeCloseAsync(RCE rce, Code code,
			StorageStatus storedStatus)
		{
			var result = rce.PromptQuestion(
				string.Format(Localization.LocalizeString("Save changes to {0}?", 627), code.Title),
				Localization.LocalizeString("Save Script Changes?", 628),
				MessageBoxType.Question, true, true);

			// Yes saves and passes the save outcome through, No closes without saving, and any
			// other answer such as cancel keeps the code open.
			switch (result)
			{
				case DialogResult.Yes:
					return (Result)await CodeSaveCommand.SaveScriptAsync(rce, code, storedStatus);
				case DialogResult.No:
					return Result.CloseSkipped;
				default:
					return Result.CloseCanceled;
			}
		}

		public static async Task PromptSaveCloseAllAsync(RCE rce, bool keepActive)
		{
			// Ids are collected first and removed together after the loop, rather than while Codes
			// is still being enumerated.
			var remove = new HashSet<Guid>();

			var activeCode = rce.ActiveState.ActiveCode;
			// keepActive only takes effect when there is an active code; with none, every code is
			// considered for closing.
			keepActive &= rce.ActiveState.HasCode;

			foreach (var block in rce.ActiveState.Codes)
			{
				if (keepActive && block == activeCode)
					continue;

				var code = block.Code; // Un-wrap.
				var storedStatus = code.StoredStatus;
				// Only codes stored below Stored are asked about, and stored ones close silently.
				// Each unsaved code is activated first, so the question refers to the visible
				// script.
				if (storedStatus < StorageStatus.Stored)
				{
					rce.ActiveState.ActivateCode(code.Id);
					switch (await PromptSaveBeforeCloseAsync(rce, code, storedStatus))
					{
						case Result.SiteStorageCanceled:
						case Result.SaveCanceled:
						case Result.CloseCanceled:
							// A cancelled save or close keeps only that code open; continue moves
							// the foreach on to the next code, so one cancel does not stop the
							// rest from closing.
							continue;
						case Result.SaveSuccess:
						case Result.CloseSkipped:
							remove.Add(code.Id);
							break;
					}
				}
				else
				{
					remove.Add(code.Id);
				}
			}

			if (keepActive)
			{
				// Prompting activated other codes, so the originally active code is reactivated
				// before the others are removed.
				rce.ActiveState.ActivateCode(activeCode.Code.Id);
			}
			rce.ActiveState.RemoveCodes(remove);
		}

		public static async Task PromptSaveCloseAsync(RCE rce, Code code)
		{
			var storedStatus = code.StoredStatus;
			if (storedStatus < StorageStatus.Stored)
			{
				switch (await PromptSaveBeforeCloseAsync(rce, code, storedStatus))
				{
					case Result.SiteStorageCanceled:
					case Result.SaveCanceled:
					case Result.CloseCanceled:
						return;
					case Result.SaveSuccess:
					case Result.CloseSkipped:
						rce.ActiveState.RemoveCode(code.Id);
						break;
				}
			}
			else
			{
				rce.ActiveState.RemoveCode(code.Id);
			}
		}

		#endregion

		#region Methods

		public CodeCloseCommand()
		{
			Title = Localization.LocalizeString("Close", 241);
			Description = Localization.LocalizeString("Close active script", 242);
			HandlesBoundCommand = true;
		}

		public override async Task ExecuteWith(RCE rce)
		{
			if (((ICommandWithArgs<CodeIdArgs>)this).Arguments is CodeIdArgs args)
			{
				var blockToClose = rce.ActiveState.FindCode(args.TargetCodeId);
				// A code id that is not open, or that names a locked code, is silently ignored.
				if (blockToClose != null && !blockToClose.Locked)
				{
					await CloseCode(rce, blockToClose.Code);
				}
			}
			else if (rce.ActiveState.HasPreview)
			{
				rce.ActiveState.ClosePreview();
			}
			else if (rce.ActiveState.ActiveCode is IStateCode blockToClose &&
				!blockToClose.Locked)
			{
				await CloseCode(rce, blockToClose.Code);
			}
			else
			{
				// Reached when there is no preview and no unlocked active code, which includes the
				// case where the active code is locked.
				await rce.ActiveCommands.Execute<CloseEditorCommand>();
			}
		}

		public override void UpdateState(RCE rce)
		{
			base.UpdateState(rce);

			// Disabled while a preview is open.
			Enabled &= !rce.ActiveState.HasPreview;
		}

		private async Task CloseCode(RCE rce, Code code)
		{
			// With a bound command, closing is handed over entirely, with the code wrapped in
			// CommandArgs, and no save prompt is shown here. Its errors are logged and reported to
			// the user rather than rethrown.
			if (HasBoundCommand)
			{
				try
				{
					await this.BoundCommand.ExecuteWithArgs(rce, new CommandArgs(code));
				}
				catch (Exception error)
				{
					RhinoCode.Logger.Error($"Error closing code on bound command | {error}");
					rce.NotifyError(Localization.LocalizeString("Error closing script", 493));
				}
			}
			else
			{
				await PromptSaveCloseAsync(rce, code);
			}
		}

		#endregion

		#region ICommandWithArgs

		CodeIdArgs? ICommandWithArgs<CodeIdArgs>.Arguments { get; set; }

		public void Execute(CodeIdArgs args)
		{
			using var _ = new ArgsProvider<CodeIdArgs>(this, args);
			Execute();
		}

		#endregion
	}
}
