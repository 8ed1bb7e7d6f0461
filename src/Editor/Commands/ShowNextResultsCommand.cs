/*
 * Declares the next-results command, marked DeactivatedCommand. Its ExecuteWith returns a
 * completed task without acting. Enabling comes from the base, which requires at least one
 * recorded run.
 */
using System.Threading.Tasks;

using RhinoCodeEditor.Attributes;
using Rhino.UI;

namespace RhinoCodeEditor.Editor.Commands;

#region snippet_regions

//[arkwright start "scriptEditor.Commands.ShowNextResults"]
[DeactivatedCommand]
//[arkwright end]

#endregion
[CommandId("editor.showNextRun")]
internal sealed class ShowNextResultsCommand : WithDebugResultsCommand
{
  public ShowNextResultsCommand()
  {
    Title = Localization.LocalizeString("Show Next Results", 21);
    Description = Localization.LocalizeString("Show next results", 22);
  }

  public override Task ExecuteWith(RCE rce)
  {
    return Task.CompletedTask;
  }
}
