/*
 * Edits the item selected in the project browser. Library code backed by a mutable library is
 * handed to the explorer's rename command; otherwise the selected project code goes to EditItem
 * together with the active project.
 */
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.projectEditItem")]
sealed class ProjectEditItemCommand : WithProjectCommand
{
  public ProjectEditItemCommand()
  {
    Title = Localize("Edit Project Item");
    Description = Localize("Edit selected project item");
  }

  public override async Task ExecuteWith(RCE rce)
  {
    var item = rce.Browser.Project.SelectedLibraryCode;
    // Library code is checked first, and both the code and its library must be selected.
    if (item != null && rce.Browser.Project.SelectedLibrary is { } library)
    {
      var site = await rce.SelectStorageSiteOfUriAsync(library.Base);
      var mutableLibrary = site?.QueryFast(library.Base, library.LanguageSpec) as IStorageSiteMutableLibrary;
      if (mutableLibrary != null)
        rce.ActiveCommands.Find<ExplorerRenameItemCommand>().Execute(new ExplorerItemCommandArgs(mutableLibrary, item));
    }
    else
    {
      EditItem(rce, rce.ActiveState.ActiveProject?.Project, rce.Browser.Project.SelectedCode);
    }
  }

  public override void UpdateState(RCE rce)
  {
    base.UpdateState(rce);
    // Project code counts only when it can be edited with an Eto Control, while any selected
    // library code enables the command.
    Enabled &= (rce.Browser.Project.HasSelectedCode && rce.Browser.Project.SelectedCode?.CanEdit<Control>() == true)
            || rce.Browser.Project.HasSelectedLibraryCode;
  }
}
