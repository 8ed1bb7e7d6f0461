/*
 * Selects all text in the active script's editor. UpdateState sets availability from the active
 * editor state alone, without calling the base update.
 */
using Eto.Forms;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Commands;
using static Rhino.UI.Localization;
using System.Threading.Tasks;

namespace RhinoCodeEditor.Editor.Commands
{
    /// <summary>
    /// Selects the whole text of the active script's editor.
    /// </summary>
    [CommandId("editor.selectAll", Keys.A, true, false)]
    sealed class SelectAllCommand : WithCodeCommand
    {
        public SelectAllCommand()
        {
            Title = LocalizeString("Select All", 174);
            Description = LocalizeString("Select all the text", 175);
        }

        #region Overrides

        public override Task ExecuteWith(RCE rce)
        {
            rce.Codes.Editors.SelectAll();
            return Task.CompletedTask;
        }

        public override void UpdateState(RCE rce)
        {
            var currentState = rce.ActiveState;
            // For each listed panel state, the command is enabled only when code is open and no
            // preview is present. For example, ConsoleShown with code and no preview gives true.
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
                    // This relies on enum ordering: states before PreviewShown switch the command
                    // off. Any other unlisted state returns without touching Enabled, so it keeps
                    // its previous value.
                    if (currentState.CurrentState < EditorState.PreviewShown)
                        Enabled = false;
                    return;
            }
        }

        #endregion
    }
}
