/*
 * Opens the item selected in the project browser, or the code given in CodeOpenArgs, and no
 * shortcut is assigned. The item is resolved in order: explicit arguments, then selected project
 * code, then selected library code, then a selected path naming a file, which is turned into a
 * StorageEntry. OpenItem receives the first one found.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.projectOpenItem", useShortcut : false)]
sealed class ProjectOpenItemCommand : WithProjectCommand, ICommandWithArgs<CodeOpenArgs>
{
  public ProjectOpenItemCommand()
  {
    Title = Localize("Open Project Item");
    Description = Localize("Open selected project item");
  }

  CodeOpenArgs? ICommandWithArgs<CodeOpenArgs>.Arguments { get; set; }

  public new void Execute(CodeOpenArgs args)
  {
    using var provider = new ArgsProvider<CodeOpenArgs>(this, args);
    base.Execute();
  }

  public override Task ExecuteWith(RCE rce)
  {
    if (!rce.ActiveState.HasProject)
      return Task.CompletedTask;

    // The cast to the interface is needed to reach the explicitly implemented Arguments property.
    var code = (ICommandWithArgs<CodeOpenArgs>)this is { Arguments: { } specificArgs } ? specificArgs.Code
            : (ICode?)rce.Browser.Project.SelectedCode ?? rce.Browser.Project.SelectedLibraryCode;
    if (code == null)
    {
      var path = rce.Browser.Project.SelectedPath;
      StorageEntry entry;
      // Directory URIs are excluded, and the entry is used only if StorageEntry.TryCreate
      // succeeds.
      if (path is not null && !path.Uri.IsDirectoryUri() && StorageEntry.TryCreate(path.Uri, out entry))
        code = entry;
    }
    if (code == null)
      return Task.CompletedTask;

    try
    {
      OpenItem(rce, code);
    }
    catch (Exception ex)
    {
      RhinoCode.Logger.Error($"Error opening project item | {ex}");
      rce.NotifyError(Localize("Error opening project item"));
    }

    return Task.CompletedTask;
  }

  public override void UpdateState(RCE rce)
  {
    base.UpdateState(rce);
    // Unlike ExecuteWith, enabling here ignores a selected path.
    Enabled &= rce.Browser.Project.HasSelectedCode
            || rce.Browser.Project.HasSelectedLibraryCode;
  }
}
