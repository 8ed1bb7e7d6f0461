/*
 * Editor command bound to P that asks the browser's explorer panel to prompt for one of its listed
 * files, passing the editor along.
 */
using System.Threading.Tasks;
using Eto.Forms;
using Rhino.UI;
using RhinoCodeEditor.Attributes;


namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.openFilePrompt", Keys.P, true, false)]
sealed class OpenFilePromptCommand : WithEditorReadyNotEmbeddedCommand {

  public OpenFilePromptCommand () {
    Title = Localization.LocalizeString ("Open File Prompt", 202);
    Description = Localization.LocalizeString (
      "Open from a list of files shown in explorer panel", 203
    );
  }


  public override Task ExecuteWith (RCE rce) {
    rce.Browser.Explorer.PromptFiles (rce);
    return Task.CompletedTask;
  }


  public override void UpdateState (RCE rce) {
    base.UpdateState (rce);
    // The base rule and a loaded explorer library must both hold; either being false disables the
    // command.
    Enabled = Enabled && rce.Browser.Explorer.HasLibrary;
  }
}
