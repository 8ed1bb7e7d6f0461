/*
 * Editor command bound to the Comma key that opens the editor options dialog for the given editor
 * and returns a completed task without awaiting anything.
 */
using System.Threading.Tasks;
using Eto.Forms;
using Rhino.UI;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Editor.Dialogs;


namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.editorOptions", Keys.Comma)]
sealed class OpenEditorOptionsCommand : WithInitCommand {

  public OpenEditorOptionsCommand () {
    Title = Localization.LocalizeString ("Options", 200);
    Description = Localization.LocalizeString ("Open script editor options", 201);
  }


  public override Task ExecuteWith (RCE rce) {
    EditorOptionsDialog.ShowDialog (rce);
    return Task.CompletedTask;
  }

}
