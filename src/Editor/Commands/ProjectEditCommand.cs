/*
 * Opens the edit dialog for the active project and, when the dialog returns true and the user
 * picks a storage site, saves the project there; cancelling either step leaves it unsaved.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Editor.Dialogs;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.projectEdit")]
sealed class ProjectEditCommand : WithProjectCommand
{
  public ProjectEditCommand()
  {
    Title = Localize("Edit Project Info");
    Description = Localize("Edit current project properties e.g. name and version");
  }

  public override async Task ExecuteWith(RCE rce)
  {
    var project = rce.ActiveState.ActiveProject!.Project;
    if (ProjectEditDialog.Edit(rce, project)
        && await rce.SelectStorageSiteWhereCanOpenAsync<Form>() is { } site)
      SaveProject(rce, site, project);
  }
}
