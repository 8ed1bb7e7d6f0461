/*
 * Copies the selected text of the active script's editor. UpdateState replaces the base
 * availability logic with one driven by the active editor state.
 */
using Eto.Forms;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Commands;
using static Rhino.UI.Localization;
using System.Threading.Tasks;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.copySelected", Keys.C, true, false)]
    sealed class SelectedCopyCommand : WithCodeCommand
    {
        public SelectedCopyCommand()
        {
            Title = LocalizeString("Copy", 176);
            Description = LocalizeString("Copy selected text", 177);
        }

        #region Overrides

        public override Task ExecuteWith(RCE rce)
        {
            rce.Codes.Editors.CopySelected();
            return Task.CompletedTask;
        }

        public override void UpdateState(RCE rce)
        {
            var currentState = rce.ActiveState;
            // In the panel states below, copying is allowed only with code present and no active
            // preview. For example, PreviewShown with a preview present gives false.
            switch (currentState.CurrentState)
            {
                case EditorState.PreviewShown:
                case EditorState.ConsoleShown:
                case EditorState.FindCodeShown:
                case EditorState.FindInCodesShown:
                case EditorState.FindPreviewShown:
                case EditorState.HistoryShown:

                    Enabled = !currentState.HasPreview && currentState.HasCode;
                    return;

                default:
                    // States ordered before PreviewShown force the command off. Later states that
                    // are not listed leave Enabled as it already was.
                    if (currentState.CurrentState < EditorState.PreviewShown)
                        Enabled = false;
                    return;
            }
        }

        #endregion
    }
}
