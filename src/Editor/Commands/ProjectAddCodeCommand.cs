/*
 * Adds the script in the active editor to the active project and logs the result, turning failures
 * into user notifications. UpdateState enables it only while editing code that has storage and a
 * project is open, and its StateScope includes CodeStorageChange alongside AnyEditor.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Projects;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.projectAddCode")]
sealed class ProjectAddCodeCommand : WithProjectCommand
{
  public override StateScope StateScope { get; protected set; } = StateScope.AnyEditor | StateScope.CodeStorageChange;

  public ProjectAddCodeCommand()
  {
    Title = Localize("Add To Project");
    Description = Localize("Add script to active project");
  }

  public override Task ExecuteWith(RCE rce)
  {
    var project = rce.ActiveState.ActiveProject?.Project;
    var code = rce.ActiveState.ActiveCode.Code;

    // With no active project or no active code, the command returns without notifying the user.
    if (project == null || code == null)
      return Task.CompletedTask;

    try
    {
      project.Add(code);
      RhinoCode.Logger.Info($"Added {code} to active project");
    }
    catch (LibraryCodeExistsException ex)
    {
      // A script already in the project raises LibraryCodeExistsException, which gets its own
      // message; any other failure falls through to the generic handler below.
      RhinoCode.Logger.Error($"Error re-adding code that already exists in project  | {ex}");
      rce.NotifyError(Localize("Script already exists in project"));
    }
    catch (Exception ex)
    {
      RhinoCode.Logger.Error($"Error adding code to project  | {ex}");
      rce.NotifyError(Localize("Error adding script"));
    }

    return Task.CompletedTask;
  }

  public override void UpdateState(RCE rce)
  {
    base.UpdateState(rce);
    // The base result is narrowed with &=, so a command the base class disabled stays disabled.
    Enabled &= EditorState.EditingCode == rce.ActiveState.CurrentState
            && rce.ActiveState.HasProject
            && rce.ActiveState.HasCode
            && rce.ActiveState.ActiveCode.Code.HasStorage;
  }
}
