/*
 * Removes the selection in the project browser from its project. Selections are checked in a fixed
 * order and the first one found is acted on: project code via RemoveItem, library code via the
 * explorer's remove command on a mutable library, a whole library, a resource, and finally a path
 * via RemovePath. UpdateState enables the command when any of these is selected, except read-only
 * paths and code.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.projectRemoveItem")]
sealed class ProjectRemoveItemCommand : WithProjectCommand
{
  public ProjectRemoveItemCommand()
  {
    Title = Localize("Remove Project Item");
    Description = Localize("Remove selected item from project");
  }

  public override async Task ExecuteWith(RCE rce)
  {
    var project = rce.ActiveState.ActiveProject?.Project;
    var code = rce.Browser.Project.SelectedCode;
    if (code != null)
    {
      RemoveItem(rce, project, code);
      return;
    }

    var item = rce.Browser.Project.SelectedLibraryCode;
    // Library code requires its library to be selected too, and the method returns here even when
    // no mutable library is found.
    if (item != null && rce.Browser.Project.SelectedLibrary is { } library)
    {
      var site = await rce.SelectStorageSiteOfUriAsync(library.Base);
      var mutableLibrary = site?.QueryFast(library.Base, library.LanguageSpec) as IStorageSiteMutableLibrary;
      if (mutableLibrary != null)
        rce.ActiveCommands.Find<ExplorerRemoveItemCommand>().Execute(new ExplorerItemCommandArgs(mutableLibrary, item));
      return;
    }

    var selectedLibrary = rce.Browser.Project.SelectedLibrary;
    if (selectedLibrary != null)
    {
      // This is reached only when no library code is selected, so the whole selected library is
      // dropped from the project's list.
      project.Libraries.Remove(selectedLibrary);
      return;
    }

    var resource = rce.Browser.Project.SelectedResource;
    if (resource != null)
    {
      project.Resources.Remove(resource);
      return;
    }

    var path = rce.Browser.Project.SelectedPath;
    if (path != null)
      RemovePath(rce, project, path);
  }

  public override void UpdateState(RCE rce)
  {
    base.UpdateState(rce);
    Enabled &= (rce.Browser.Project.HasSelectedPath && !rce.Browser.Project.SelectedPath!.IsReadOnly)
            || (rce.Browser.Project.HasSelectedCode && !rce.Browser.Project.SelectedCode!.IsReadOnly)
            || rce.Browser.Project.HasSelectedLibrary
            || rce.Browser.Project.HasSelectedLibraryCode
            || rce.Browser.Project.HasSelectedResource;
  }
}
