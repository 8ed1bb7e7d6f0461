/*
 * Saves the active script to a new location. The user picks a storage site, and the site opens a
 * themed context that prompts for a target using the language's file filters, with the script
 * title as the default name. A returned storage becomes the script's new store. Cancelling at
 * either prompt does nothing.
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
    [CommandId("editor.saveCodeAs", Keys.Shift | Keys.S, forceId: true, namespacePrefix: true)]
    sealed class CodeSaveAsCommand : WithCodeWriteCommand
    {
        public CodeSaveAsCommand()
        {
            Title = Localization.LocalizeString("Save As", 308);
            Description = Localization.LocalizeString("Save active script as", 309);
        }

        /// <inheritdoc/>
        public override async Task ExecuteWith(RCE rce)
        {
            if (rce.ActiveState.ActiveCode?.Code is { } code &&
                await rce.SelectStorageSiteWhereCanOpenAsync<Form>() is { } site)
            {
                try
                {
                    using var context = site.Open<Form>(rce, ThemeRegistry.StorageSiteTheme);

                    // A null result means the prompt was cancelled, and Store is not called on the
                    // script.
                    if (context.Store(code.Language.StorageFilters,
                        Localization.LocalizeString("Save Script As", 232), code.Title)
                        is { } storage)
                    {
                        code.Store(storage);
                    }
                }
                catch (System.Exception ex)
                {
                    RhinoCode.Logger.Error($"Error saving code as | {ex}");
                    rce.NotifyError(Localization.LocalizeString("Error saving script as", 233));
                }
            }
        }

        /// <inheritdoc/>
        public override void UpdateState(RCE rce)
        {
            // Launch options decide whether the command is exposed publicly; enablement is
            // computed separately.
            IsPublicCommand = rce.LaunchOptions.ShowSaveAs;

            switch (rce.ActiveState.CurrentState)
            {
                case EditorState.Initializing:
                    Enabled = false;
                    break;
                case EditorState.Idling:
                case EditorState.EditingCode:
                    // Needs an active script and no preview shown; every busy state below disables
                    // it.
                    Enabled = !rce.ActiveState.HasPreview && rce.ActiveState.ActiveCode is not null;
                    break;
                case EditorState.RestoringCode:
                case EditorState.PlayingCode:
                case EditorState.PlayingForeverCode:
                case EditorState.DebuggingCode:
                case EditorState.ProfilingCode:
                    Enabled = false;
                    break;
            }
        }
    }
}
