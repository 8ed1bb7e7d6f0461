/*
 * A menu entry for creating a script: it has no logic of its own and passes execution to the
 * registered CodeNewCommand through the active command set.
 */
using System.Threading.Tasks;
using Eto.Forms;
using RhinoCodeEditor.Attributes;
using static Rhino.UI.Localization;

namespace RhinoCodeEditor.Editor.Commands
{
  [CommandId("editor.newCodeByMenu", Keys.None, true, false)]
  sealed class CodeNewByMenuCommand : WithEditorReadyNotEmbeddedCommand
  {
    public CodeNewByMenuCommand()
    {
      Title = LocalizeString("New", 252);
      Description = LocalizeString("Create new script", 253);
    }

    public override Task ExecuteWith(RCE rce) => rce.ActiveCommands.Execute<CodeNewCommand>();
  }
}
