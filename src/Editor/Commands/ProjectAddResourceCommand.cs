/*
 * Adds shared resources to a project. The target comes from optional arguments or the active
 * project, the user picks a storage site, and AddManyResource receives both. No arguments beyond
 * the project are needed.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.projectAddResource")]
sealed class ProjectAddResourceCommand : WithProjectCommand, ICommandWithArgs<ProjectAddResourceCommandArgs>
{
  public ProjectAddResourceCommand()
  {
    Title = Localize("Add New Project Shared Resource");
    Description = Localize("Add new shared resource to active project");
  }

  ProjectAddResourceCommandArgs? ICommandWithArgs<ProjectAddResourceCommandArgs>.Arguments { get; set; }

  public new void Execute(ProjectAddResourceCommandArgs args)
  {
    using var provider = new ArgsProvider<ProjectAddResourceCommandArgs>(this, args);
    base.Execute();
  }

  public override async Task ExecuteWith(RCE rce)
  {            
    if (ProjectAddResourceCommandArgs.TryGetProject(this, rce, out var project)
        && await rce.SelectStorageSiteWhereCanOpenAsync<Form>() is { } site)
      AddManyResource(rce, site, project!);
  }
}

readonly struct ProjectAddResourceCommandArgs(IProject? project)
{
  /// <summary>
  /// Arguments, when present, replace the active project and make the result true; otherwise the
  /// result reflects whether a project is active.
  /// </summary>
  public static bool TryGetProject(ICommandWithArgs<ProjectAddResourceCommandArgs> command, RCE rce, out IProject? project)
  {
    project = rce.ActiveState.ActiveProject?.Project;

    if (command.Arguments is { } args)
    {
      project = args.Project;
      return true;
    }

    return project is not null;
  }

  public IProject? Project { get; } = project;
}
