/*
 * Editor command bound to Shift+L. It calls `RCL.Open` with the editor, then clears the status
 * flag for pending logs and dismisses the active state's notification, so the log indicator resets
 * once opened.
 */
using System.Threading.Tasks;
using Eto.Forms;
using Rhino.UI;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Logger;


namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.openRhinoCodeLogs", Keys.Shift | Keys.L)]
sealed class OpenRhinoCodeLogsCommand : WithEditorReadyCommand {

  public OpenRhinoCodeLogsCommand () {
    Title = Localization.LocalizeString ("Open Logger", 226);
    Description = Localization.LocalizeString ("Open Script Editor logger window", 227);
  }


  public override Task ExecuteWith (RCE rce) {
    RCL.Open (rce);
    rce.Status.HasLogs = false;
    rce.ActiveState.DismissNotification ();
    return Task.CompletedTask;
  }

}
