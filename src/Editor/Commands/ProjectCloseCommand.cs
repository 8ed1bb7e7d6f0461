/*
 * Closes the active project, first asking whether to save when its last stored status is below
 * Saved. Yes runs ProjectSaveCommand, No closes without saving, and any other answer, such as
 * Cancel, leaves the project open.
 */
using Rhino.Runtime.Code.Storage;
using Eto.Forms;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.projectClose")]
sealed class ProjectCloseCommand : WithProjectCommand
{
  public ProjectCloseCommand()
  {
    Title = Localize("Close Project");
    Description = Localize("Close active project");
  }

  public override async Task ExecuteWith(RCE rce)
  {
    var project = rce.ActiveState.ActiveProject;
    // StorageStatus values are compared by order, so any status ranked below Saved counts as
    // unsaved changes and triggers the prompt.
    if (project.LastStoredStatus < StorageStatus.Saved)
      switch (rce.PromptQuestion(string.Format(Localize("Save changes to {0}?"), project.Project.Identity.Name),
                                 Localize("Save Project Changes?"),
                                 MessageBoxType.Question,
                                 true,
                                 showCancel: true))
      {
        // The project is closed only if the stored status shows the save completed.
        case DialogResult.Yes:
          await rce.ActiveCommands.Execute<ProjectSaveCommand>();
          if (project.LastStoredStatus >= StorageStatus.Saved)
            rce.ActiveState.CloseProject();
          break;
        case DialogResult.No:
          rce.ActiveState.CloseProject();
          break;
      }
    else
      rce.ActiveState.CloseProject();
  }
}
