/*
 * Command marked `DeactivatedCommand` that asks the editor instance to close its workspace and
 * returns a completed task.
 */
using System.Threading.Tasks;
using Eto.Forms;
using RhinoCodeEditor.Attributes;


namespace RhinoCodeEditor.Editor.Commands;

[DeactivatedCommand]
[CommandId("editor.closeWorkspace", Keys.None, true, false)]
sealed class WorkspaceCloseCommand : WithWorkspaceCommand {

  public override Task ExecuteWith (RCE rce) {
    rce.CloseWorkspace ();
    return Task.CompletedTask;
  }
}
