/*
 * Adds a new library to a project. Arguments given to Execute are passed through ArgsProvider
 * around the base Execute call. ExecuteWith proceeds only when a project is found, arguments
 * carrying a language exist, and the user picks a storage site; it then passes all three to
 * AddLibrary. Without arguments nothing is added, because TryGetArgs fails.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.projectAddLibrary")]
sealed class ProjectAddLibraryCommand : WithProjectCommand, ICommandWithArgs<ProjectAddLibraryCommandArgs>
{
  public ProjectAddLibraryCommand()
  {
    Title = Localize("Add New Project Library");
    Description = Localize("Add new library to active project");
  }

  ProjectAddLibraryCommandArgs? ICommandWithArgs<ProjectAddLibraryCommandArgs>.Arguments { get; set; }

  public new void Execute(ProjectAddLibraryCommandArgs args)
  {
    using var provider = new ArgsProvider<ProjectAddLibraryCommandArgs>(this, args);
    base.Execute();
  }

  public override async Task ExecuteWith(RCE rce)
  {
    // The conditions short-circuit in order, so the storage site prompt appears only after both
    // the project and the arguments are found.
    if (ProjectAddLibraryCommandArgs.TryGetProject(this, rce, out var project)
        && ProjectAddLibraryCommandArgs.TryGetArgs(this, out var language)
        && await rce.SelectStorageSiteWhereCanOpenAsync<Form>() is { } site)
      AddLibrary(rce, site, project!, language!);
  }
}

readonly struct ProjectAddLibraryCommandArgs(IProject? project, ILanguage? language)
{
  /// <summary>
  /// Same rule as for the add-item arguments: present arguments win over the active project and
  /// make this return true.
  /// </summary>
  public static bool TryGetProject(ICommandWithArgs<ProjectAddLibraryCommandArgs> command, RCE rce, out IProject? project)
  {
    project = rce.ActiveState.ActiveProject?.Project;

    if (command.Arguments is { } args)
    {
      project = args.Project;
      return true;
    }

    return project is not null;
  }

  public static bool TryGetArgs(ICommandWithArgs<ProjectAddLibraryCommandArgs> command, out ILanguage? language)
  {
    language = null;

    if (command.Arguments is { } args)
    {
      language = args.Language;
      return true;
    }

    return false;
  }

  public IProject? Project { get; } = project;
  public ILanguage? Language { get; } = language;
}
