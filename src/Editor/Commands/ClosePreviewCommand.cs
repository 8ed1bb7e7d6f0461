/*
 * Closes the preview tab held by the active editor state and returns an already finished task,
 * since nothing here is awaited.
 */
using Eto.Forms;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Commands;
using System.Threading.Tasks;
using static Rhino.UI.Localization;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.closePreview", Keys.None, true, false)]
    sealed class ClosePreviewCommand : WithInitCommand
    {
        public ClosePreviewCommand()
        {
            Title = LocalizeString("Close Preview", 194);
            Description = LocalizeString("Close preview tab", 195);
        }

        #region Overrides

        public override Task ExecuteWith(RCE rce)
        {
            // UpdateState is not overridden, so availability comes entirely from the base command
            // class.
            rce.ActiveState.ClosePreview();
            return Task.CompletedTask;
        }

        #endregion
    }
}
