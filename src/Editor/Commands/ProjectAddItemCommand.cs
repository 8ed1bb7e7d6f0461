/*
 * Adds new items to a project, either through the explorer's add-item command when a library is
 * selected in the project browser, or through the project itself. Callers can pass
 * ProjectAddItemCommandArgs to Execute, which hands them to ArgsProvider around the base Execute
 * call, and ExecuteWith then reads them through the static helpers. When there is a project but no
 * arguments, a ProjectAddMenu is shown; when there are arguments, the path and language go
 * straight to AddManyItem.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.projectAddItem")]
sealed class ProjectAddItemCommand : WithProjectCommand, ICommandWithArgs<ProjectAddItemCommandArgs>
{
  public ProjectAddItemCommand()
  {
    Title = Localize("Add New Item To Project");
    Description = Localize("Add new item to project");
  }

  ProjectAddItemCommandArgs? ICommandWithArgs<ProjectAddItemCommandArgs>.Arguments { get; set; }

  public new void Execute(ProjectAddItemCommandArgs args)
  {
    using var provider = new ArgsProvider<ProjectAddItemCommandArgs>(this, args);
    base.Execute();
  }

  public override async Task ExecuteWith(RCE rce)
  {
    var library = rce.Browser.Project.SelectedLibrary;
    // A selected library takes precedence. The storage site for its base URI is looked up, and the
    // explorer add command runs only if that site resolves to a mutable library; otherwise nothing
    // happens.
    if (library != null) 
    {
      var site = await rce.SelectStorageSiteOfUriAsync(library.Base);
      var mutableLibrary = site?.QueryFast(library.Base, library.LanguageSpec) as IStorageSiteMutableLibrary;
      if (mutableLibrary != null)
        rce.ActiveCommands.Find<ExplorerAddItemCommand>().Execute(new ExplorerCommandArgs(mutableLibrary));

    }
    else
    {
      if (ProjectAddItemCommandArgs.TryGetProject(this, rce, out var project)
          && await rce.SelectStorageSiteWhereCanOpenAsync<Form>() is { } siteToSave)
      {
        // show is true only when no arguments were supplied, since TryGetArgs returns true
        // whenever arguments exist.
        var show = !ProjectAddItemCommandArgs.TryGetArgs(this, out var path, out var language);
        if (show)
          new ProjectAddMenu(rce, siteToSave, project!).Show();
        else
          AddManyItem(rce, siteToSave, project!, path!, language!);
      }
    }
  }
}

/// <summary>
/// Optional arguments for the add-item command; all three values may be null.
/// </summary>
readonly struct ProjectAddItemCommandArgs(IProject? project, ProjectPath? path, ILanguage? language)
{
  public static bool TryGetArgs(ICommandWithArgs<ProjectAddItemCommandArgs> command, out ProjectPath? path, out ILanguage? language)
  {
    path = null;
    language = null;

    if (command.Arguments is { } args)
    {
      path = args.Path;
      language = args.Language;
      return true;
    }

    return false;
  }

  /// <summary>
  /// Returns true whenever arguments are present and takes the project from them, so an explicit
  /// argument overrides the active project. For example, with arguments holding project Q while P
  /// is active, project is Q; with no arguments and no active project, project is null and the
  /// result is false.
  /// </summary>
  public static bool TryGetProject(ICommandWithArgs<ProjectAddItemCommandArgs> command, RCE rce, out IProject? project)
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
  public ProjectPath? Path { get; } = path;
  public ILanguage? Language { get; } = language;
}
