/*
 * Copies the active script's storage URI, converted with ToPath, to the clipboard. The command is
 * enabled only when the base stored-code check allows it and no preview is shown.
 */
using System.Threading.Tasks;
using Eto.Forms;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.copyCodePath", forceId: true, namespacePrefix: true)]
    sealed class CopyCodePathCommand : WithCodeStoredCommand
    {
        public CopyCodePathCommand()
        {
            Title = Localization.LocalizeString("Copy Path", 314);
            Description = Localization.LocalizeString("Copy absolute path of active script to clipboard", 315);
        }

        public override Task ExecuteWith(RCE rce)
        {
            // With no active script, nothing is copied and the task completes immediately.
            if (rce.ActiveState.ActiveCode is { } stateCode)
            {
                if (stateCode.Code.Storage.Uri.IsFile)
                    Clipboard.Instance.Text = stateCode.Code.Storage.Uri.ToPath();
                else
                    Clipboard.Instance.Text = stateCode.Code.Storage.Uri.ToPath();
            }
            return Task.CompletedTask;
        }

        public override void UpdateState(RCE rce)
        {
            base.UpdateState(rce);
            // Narrows the base enablement: a preview disables the command, but nothing here can
            // enable it.
            Enabled = Enabled && false == rce.ActiveState.HasPreview;
        }
    }
}
