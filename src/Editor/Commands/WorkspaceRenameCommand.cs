/*
 * Renames a workspace given a target and a new title. `Execute(args)` attaches the arguments
 * through an `ArgsProvider` for one parameterless `Execute` call, and `ExecuteWith` reads them
 * back. With no arguments set it does nothing.
 */
using System.Threading.Tasks;
using Eto.Forms;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Commands;


namespace RhinoCodeEditor.Editor.Commands;

[DeactivatedCommand]
[CommandId("editor.renameWorkspace", Keys.None, true, false)]
sealed class WorkspaceRenameCommand : WithWorkspaceAllowedCommand, ICommandWithArgs<WorkspaceRenameCommand.RenameWorkspaceArgs> {

  /// <summary>
  /// Workspace command with args
  /// </summary>
  public readonly struct RenameWorkspaceArgs (Workspace workspace, string newTitle) {
    public string NewTitle { get; } = newTitle;
    public Workspace TargetWorkspace { get; } = workspace;
  }


  /// <summary>
  /// This is an explicit interface member, so `ExecuteWith` has to cast to the interface to read
  /// it.
  /// </summary>
  RenameWorkspaceArgs? ICommandWithArgs<RenameWorkspaceArgs>.Arguments { get; set; }


  public void Execute (RenameWorkspaceArgs args) {
    // The provider is disposed when this method returns, so it is scoped to the single `Execute`
    // call.
    using var _ = new ArgsProvider<RenameWorkspaceArgs> (this, args);
    Execute ();
  }


  public override Task ExecuteWith (RCE rce) {
    var args = ((ICommandWithArgs<RenameWorkspaceArgs>) this).Arguments;
    if (args.HasValue) {
      var renameArgs = args.Value;
      // The rename goes through the static `RCE` member by workspace id, passing the title
      // unchanged.
      RCE.RenameWorkspace (renameArgs.TargetWorkspace.Id, renameArgs.NewTitle);
    }

    return Task.CompletedTask;
  }
}
