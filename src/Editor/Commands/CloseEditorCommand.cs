/*
 * Closes the editor window: ExecuteWith casts the editor instance to an Eto window and closes it.
 * UpdateState narrows the base enabled state so that the command is off for an embedded launch.
 */
using Eto.Forms;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Commands;
using System.Threading.Tasks;
using static Rhino.UI.Localization;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.closeEditor", Keys.None, true, false)]
    sealed class CloseEditorCommand : WithInitCommand
    {
        public CloseEditorCommand()
        {
            Title = LocalizeString("Close Editor", 192);
            Description = LocalizeString("Close editor", 193);
        }

        #region Overrides

        public override Task ExecuteWith(RCE rce)
        {
            ((Window)rce).Close();
            return Task.CompletedTask;
        }

        public override void UpdateState(RCE rce)
        {
            base.UpdateState(rce);
            // The compound AND can only clear Enabled, so whatever the base update decided still
            // applies, and an embedded editor keeps the command off.
            Enabled &= !rce.LaunchOptions.Embedded;
        }

        #endregion
    }
}
