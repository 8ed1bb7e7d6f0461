/*
 * Publishes the active project through ProjectPublishDialog, but first requires the project to
 * have storage and otherwise tells the user to save it.
 */
using Rhino;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Editor.Dialogs;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.projectPublish")]
sealed class ProjectPublishCommand : WithProjectCommand
{
  public ProjectPublishCommand()
  {
    Title = Localize("Publish Project");
    Description = Localize("Publish active project");
  }

  public override Task ExecuteWith(RCE rce)
  {
    var project = rce.ActiveState.ActiveProject!.Project;
    if (project.Storage == null)
    {
      rce.PromptMessage(Localize("Project must be saved before publishing"));
      return Task.CompletedTask;
    }

    // The publish dialog runs inside a BatchChange scope that is disposed once Publish returns.
    using (rce.ActiveState.BatchChange())
      ProjectPublishDialog.Publish(rce, project);

    return Task.CompletedTask;
  }
}
