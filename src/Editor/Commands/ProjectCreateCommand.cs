/*
 * Creates a new project on a project server, saves it to a storage site the user picks, fills in
 * its identity, opens it, and then runs ProjectEditCommand so its properties can be edited. The
 * server comes from ProjectServerCommandArgs when given, otherwise from a picker; dismissing any
 * picker ends the command without changes.
 */
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.projectCreate")]
sealed class ProjectCreateCommand : WithEditorReadyNotEmbeddedCommand, ICommandWithArgs<ProjectServerCommandArgs>
{
  public ProjectCreateCommand()
  {
    Title = Localize("Create Project");
    Description = Localize("Create new project");
  }

  ProjectServerCommandArgs? ICommandWithArgs<ProjectServerCommandArgs>.Arguments { get; set; }

  public new void Execute(ProjectServerCommandArgs args)
  {
    using var provider = new ArgsProvider<ProjectServerCommandArgs>(this, args);
    base.Execute();
  }

  public override async Task ExecuteWith(RCE rce)
  {
    IProjectServer? platform;
    // Arguments that name a server skip the server picker.
    if (ProjectServerCommandArgs.TryGetPlatform(this, out platform))
    {
      await CreateProject(rce, platform!);
      return;
    }

    var selected = await rce.SelectProjectServerAsync();
    if (selected != null)
      await CreateProject(rce, selected);
  }

  static async Task CreateProject(RCE rce, IProjectServer server)
  {
    try
    {
      var project = server.CreateProject();
      // Identity is filled in only after SaveProject succeeds, because the name is derived from
      // the saved storage title.
      if (project is not null
          && await rce.SelectStorageSiteWhereCanOpenAsync<Form>() is { } site
          && WithProjectCommand.SaveProject(rce, site, project))
      {
        // The name is the storage title without its extension; for example, a title of Shapes.proj
        // gives Shapes.
        project.Identity.Name = Path.GetFileNameWithoutExtension(project.Storage!.Title);
        project.Identity.Version = ProjectVersion.Default;
        // The first entry in RCE.Publishers, if any, becomes the publisher; with none, the
        // publisher is left unchanged.
        if (RCE.Publishers.FirstOrDefault() is { } publisher)
          project.Identity.Publisher = publisher;
        rce.ActiveState.OpenProject(project);
        rce.ActiveOptions.ShowBrowser = true;
        await rce.ActiveCommands.Execute<ProjectEditCommand>();
      }
    }
    catch (StorageException ex)
    {
      // Storage failures are reported as a save error; any other exception is logged and reported
      // under the generic message below.
      RhinoCode.Logger.Error($"Error saving code | {ex}");
      rce.NotifyError(Localize("Error saving script"));
    }
    catch (Exception ex)
    {
      RhinoCode.Logger.Error($"Error adding command | {ex}");
      rce.NotifyError(Localize("Error adding command"));
    }
  }
}
