/*
 * Saves every open script one after another, reusing the single-script save logic. Each save is
 * awaited, so scripts that need a location prompt the user in turn.
 */
using System.Linq;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.saveAllCodes", Eto.Forms.Keys.Alt | Eto.Forms.Keys.S, forceId: true, namespacePrefix: true)]
    sealed class CodesSaveAllCommand : WithCodeWriteCommand
    {
        public CodesSaveAllCommand()
        {
            Title = Localization.LocalizeString("Save All", 312);
            Description = Localization.LocalizeString("Save all open scripts", 313);
        }

        public override async Task ExecuteWith(RCE rce)
        {
            foreach (var state in rce.ActiveState.Codes)
            {
                var code = state.Code;
                var storedStatus = code.StoredStatus;

                // Uses the same skip rule as Save. The result of each save is ignored, so
                // cancelling one prompt moves on to the next script.
                if (StorageStatus.NotSavable == storedStatus ||
                    code.Storage?.IsReadOnly is true)
                    continue;

                await CodeSaveCommand.SaveScriptAsync(rce, code, storedStatus);
            }
        }

        public override void UpdateState(RCE rce)
        {
            IsPublicCommand = rce.LaunchOptions.ShowSaveAll;

            var state = rce.ActiveState;
            switch (state.CurrentState)
            {
                // Initializing, Idling and every busy state disable the command; states not listed
                // leave Enabled unchanged.
                case EditorState.Initializing:
                    Enabled = false;
                    break;
                case EditorState.Idling:
                    Enabled = false;
                    break;
                case EditorState.EditingCode:
                    // While editing, the command is enabled when no preview is shown and the
                    // number of open scripts is anything other than one.
                    Enabled = !state.HasPreview && state.Codes.Count() != 1;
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
