/*
 * Editor command bound to Shift+P that asks the editor instance to show its command prompt and
 * returns an already completed task.
 */
using System.Threading.Tasks;
using Eto.Forms;
using Rhino.UI;
using RhinoCodeEditor.Attributes;


namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.openCommandPrompt", Keys.Shift | Keys.P, true, false)]
sealed class OpenCommandPromptCommand : WithInitCommand {

  public OpenCommandPromptCommand () {
    Title = Localization.LocalizeString ("Open Command Prompt", 196);
    Description = Localization.LocalizeString ("Open editor command prompt", 197);
  }


  public override Task ExecuteWith (RCE rce) {
    rce.PromptCommands ();
    return Task.CompletedTask;
  }

}
