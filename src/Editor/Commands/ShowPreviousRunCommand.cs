/*
 * Declares the previous-results command, marked DeactivatedCommand. Execution returns a completed
 * task and does nothing. The base enables it only when debug controls report at least one run.
 */
using System.Threading.Tasks;

using RhinoCodeEditor.Attributes;
using Rhino.UI;

namespace RhinoCodeEditor.Editor.Commands;

#region snippet_regions

//[arkwright start "scriptEditor.Commands.ShowPreviousRun"]
[DeactivatedCommand]
//[arkwright end]

#endregion
[CommandId("editor.showPrevRun")]
internal sealed class ShowPreviousRunCommand : WithDebugResultsCommand
{
  public ShowPreviousRunCommand()
  {
    Title = Localization.LocalizeString("Show Previous Results", 23);
    Description = Localization.LocalizeString("Show previous results", 24);
  }

  public override Task ExecuteWith(RCE rce)
  {
    return Task.CompletedTask;
  }
}
