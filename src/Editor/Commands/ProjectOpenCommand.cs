/*
 * Opens projects from three sources in priority order: a ready project passed in ProjectOpenArgs,
 * a server passed in ProjectServerCommandArgs followed by a storage site prompt, or a server and
 * site both chosen by the user. The static drag helpers let a drop target test, describe and open
 * a dropped project file. A drop builds the project through the first server that reads the
 * storage, then runs this command with ProjectOpenArgs. Each argument type has its own Arguments
 * property and Execute overload.
 */
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands;

/// <summary>
/// Bound to Ctrl+Shift+O.
/// </summary>
[CommandId("editor.projectOpen", Keys.Control | Keys.Shift | Keys.O)]
sealed class ProjectOpenCommand : WithEditorReadyNotEmbeddedCommand, ICommandWithArgs<ProjectOpenArgs>, ICommandWithArgs<ProjectServerCommandArgs>
{
  public static bool IsProjectUri(DragEventArgs e)
  {
    // Only the first dropped URI is checked; it qualifies when a storage can be created for it and
    // at least one project server reads that storage.
    var uri = e.Data.Uris is { } uris && uris.Length >= 1 ? uris[0] : null;
    if (uri is not null
        && RhinoCode.StorageSites.TryCreateStorage(uri, out var storage)
        && RhinoCode.ProjectServers.WhereReads(storage).FirstOrDefault() is not null)
      return true;

    return false;
  }

  public static void UpdateFromDragArgs(RCE rce, DragEventArgs e)
  {
    // The effect is set to Move before the early return, so it applies even when drop descriptions
    // are unsupported.
    e.Effects = DragEffects.Move;
    if (!e.SupportsDropDescription)
      return;

    // With no URIs in the drag data the first description is used; otherwise the open-project
    // description is used.
    if (e.Data.Uris == null)
      e.SetDropDescription("Unknown Language {0}");
    else
      e.SetDropDescription("Open Project {0}");
  }

  public static void OpenFromDragArgs(RCE rce, DragEventArgs e)
  {
    // Repeats the IsProjectUri checks but keeps the matching server so it can create the project
    // from the storage.
    var uri = e.Data.Uris is { } uris && uris.Length >= 1 ? uris[0] : null;
    if (uri is not null
        && RhinoCode.StorageSites.TryCreateStorage(uri, out var storage)
        && RhinoCode.ProjectServers.WhereReads(storage).FirstOrDefault() is { } server)
    {
      var cmd = rce.ActiveCommands.Find<ProjectOpenCommand>();
      try
      {
        var project = server.CreateProject(storage);
        var args = new ProjectOpenArgs(project);
        cmd.Execute(args);
      }
      catch (Exception ex)
      {
        // Failures while creating or opening the dropped project are logged and reported rather
        // than escaping the drop handler.
        RhinoCode.Logger.Error($"Error opening drag-dropped project | {ex}");
        rce.NotifyError("Error Opening Project");
      }
    }
  }

  public ProjectOpenCommand()
  {
    Title = Localize("Open Project");
    Description = Localize("Open existing project");
  }

  ProjectOpenArgs? ICommandWithArgs<ProjectOpenArgs>.Arguments { get; set; }

  public new void Execute(ProjectOpenArgs args)
  {
    using var provider = new ArgsProvider<ProjectOpenArgs>(this, args);
    base.Execute();
  }

  ProjectServerCommandArgs? ICommandWithArgs<ProjectServerCommandArgs>.Arguments { get; set; }

  public new void Execute(ProjectServerCommandArgs args)
  {
    using var provider = new ArgsProvider<ProjectServerCommandArgs>(this, args);
    base.Execute();
  }

  public override async Task ExecuteWith(RCE rce)
  {
    // A project passed directly takes precedence and is opened without any prompt.
    if (ProjectOpenArgs.TryGetProject(this, out var project))
    {
      OpenProject(rce, project!);
      return;
    }

    if (ProjectServerCommandArgs.TryGetPlatform(this, out var platform))
    {
      var siteToOpen = await rce.SelectStorageSiteWhereCanOpenAsync<Form>();
      if (siteToOpen != null)
        OpenProject(rce, platform!, siteToOpen);

      return;
    }

    var selected = await rce.SelectProjectServerAsync();
    if (selected != null)
    {
      // The site picker title names the chosen server.
      var title = string.Format(Localize("Open Project ({0})"), selected.Id.Name);
      var siteToOpen = await rce.SelectStorageSiteWhereCanOpenAsync<Form>(title);
      if (siteToOpen != null)
        OpenProject(rce, selected, siteToOpen);
    }
  }
}

readonly struct ProjectOpenArgs(IProject project)
{
  public static bool TryGetProject(ICommandWithArgs<ProjectOpenArgs> command, out IProject? project)
  {
    project = null;    
    
    if (command.Arguments is { } args)
    {
      project = args.Project;
      return true;
    }

    return false;
  }

  public IProject Project { get; } = project;  
}
