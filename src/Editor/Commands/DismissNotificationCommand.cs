/*
 * Clears the active notification through the editor's active state and completes synchronously.
 * Availability and the other command behavior stay with the base class.
 */
using Eto.Forms;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Commands;
using System.Threading.Tasks;
using static Rhino.UI.Localization;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.dismissNotification", Keys.None, true, true)]
    sealed class DismissNotificationCommand : WithInitCommand
    {
        public DismissNotificationCommand()
        {
            Title = LocalizeString("Dismiss Notification", 198);
            Description = LocalizeString("Clear active notification", 199);
        }

        #region Overrides

        public override Task ExecuteWith(RCE rce)
        {
            // A plain call with nothing to await, so the completed task is returned right after
            // it.
            rce.ActiveState.DismissNotification();
            return Task.CompletedTask;
        }

        #endregion
    }
}
