using System.Threading.Tasks;
using Eto.Forms;
using RhinoCodeEditor.Attributes;


namespace RhinoCodeEditor.Editor.Commands;

[DeactivatedCommand]
[CommandId("editor.openWorkspace", Keys.None, true, false)]
sealed class WorkspaceOpenCommand : WithWorkspaceArgsCommand {

  /// <summary>
  /// Without arguments nothing is opened; otherwise the target workspace itself, not its id, is
  /// handed to the editor.
  /// </summary>
  public override Task ExecuteWith (RCE rce) {
    var args = ((ICommandWithArgs<WithWorkspaceArgsCommand.WithWorkspaceArgs>) this).Arguments;
    if (args.HasValue) {
      rce.OpenWorkspace (args.Value.TargetWorkspace);
    }

    return Task.CompletedTask;
  }
}
