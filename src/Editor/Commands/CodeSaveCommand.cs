/*
 * Saves scripts, either in place or by prompting for a location. SaveScriptAsync is shared with
 * Save All: a non-default stored status writes back with code.Store(), while any other status has
 * the user pick a storage site and a target. The Result tells callers whether the site picker or
 * the save prompt was cancelled, or whether the save succeeded.
 */
using System.Threading.Tasks;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.saveCode", Keys.S, forceId: true, namespacePrefix: true)]
    sealed class CodeSaveCommand : WithCodeWriteCommand
    {
        public enum Result
        {
            SiteStorageCanceled,
            SaveCanceled,
            SaveSuccess
        }

        public static async Task<Result> SaveScriptAsync(RCE rce, Rhino.Runtime.Code.Code code, StorageStatus storedStatus)
        {
            // default(StorageStatus) is the enum's zero value. Any other status takes the in-place
            // path, and a failure there returns SaveCanceled rather than falling back to
            // prompting.
            if (default(StorageStatus) != storedStatus)
            {
                try
                {
                    code.Store();
                    return Result.SaveSuccess;
                }
                catch (System.Exception ex)
                {
                    RhinoCode.Logger.Error($"Error saving code | {ex}");
                    rce.NotifyError(Localization.LocalizeString("Error Saving Script", 595));
                    return Result.SaveCanceled;
                }
            }

            return await SaveScriptAsync(rce, code);
        }

        public static async Task<Result> SaveScriptAsync(RCE rce, Rhino.Runtime.Code.Code code)
        {
            // The script title is appended to the site prompt so the user can tell which script is
            // being saved, including when Save All prompts for several.
            var promptForSaveFilePath = $"{Localization.LocalizeString("Save Script", 234)} ({code.Title})";

            if (await rce.SelectStorageSiteWhereCanOpenAsync<Form>(promptForSaveFilePath)
                is { } site)
            {
                try
                {
                    using var context = site.Open<Form>(rce, ThemeRegistry.StorageSiteTheme);

                    if (context.Store(code.Language.StorageFilters,
                        Localization.LocalizeString("Save Script", 234), code.Title)
                        is { } storage)
                    {
                        code.Store(storage);
                        return Result.SaveSuccess;
                    }

                    // Reached when the user cancels the storage prompt inside an opened site.
                    return Result.SaveCanceled;
                }
                catch (System.Exception ex)
                {
                    RhinoCode.Logger.Error($"Error saving code | {ex}");
                    rce.NotifyError(Localization.LocalizeString("Error saving script", 235));
                }
            }

            // Also returned after an exception in the prompt path, since the catch block does not
            // return.
            return Result.SiteStorageCanceled;
        }

        /// <inheritdoc />
        public override StateScope StateScope { get; protected set; } = StateScope.AnyEditor | StateScope.CodeReadonlyChange | StateScope.CodeTextChange | StateScope.CodeStorageChange;

        public CodeSaveCommand()
        {
            Title = Localization.LocalizeString("Save", 310);
            Description = Localization.LocalizeString("Save active script", 311);
        }

        public override async Task ExecuteWith(RCE rce)
        {
            if (rce.ActiveState.ActiveCode?.Code is { } code)
            {
                var storedStatus = code.StoredStatus;

                // Not-savable scripts and read-only storage are skipped silently, without a
                // notification.
                if (StorageStatus.NotSavable == storedStatus ||
                    code.Storage?.IsReadOnly is true)
                    return;

                await SaveScriptAsync(rce, code, storedStatus);
            }
        }

        public override void UpdateState(RCE rce)
        {
            IsPublicCommand = rce.LaunchOptions.ShowSave;

            var state = rce.ActiveState;
            switch (state.CurrentState)
            {
                case EditorState.EditingCode:
                    // If the editing state has no active script, Enabled keeps its previous value.
                    if (state.ActiveCode is { } code)
                    {
                        // Enabled only when no preview is shown, the text is writable, and the
                        // last stored status is ordered before NotSavable in the enum.
                        Enabled = !state.HasPreview &&
                            false == code.Code.Text.IsReadOnly &&
                            code.LastStoredStatus < StorageStatus.NotSavable;
                    }
                    break;
                default:
                    Enabled = false;
                    break;
            }
        }
    }
}
