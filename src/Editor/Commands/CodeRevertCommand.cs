/*
 * Reverts the active script by reloading it from its storage; a script that has no storage gets a
 * warning and nothing is reloaded.
 */
using System.Threading.Tasks;
using Eto.Forms;
using RhinoCodeEditor.Attributes;
using static Rhino.UI.Localization;

namespace RhinoCodeEditor.Editor.Commands
{
  [CommandId("editor.revertCode", Keys.None, true, true)]
  sealed class CodeRevertCommand : WithCodeWriteCommand
  {
    public CodeRevertCommand()
    {
      Title = LocalizeString("Revert", 285);
      Description = LocalizeString("Revert active script to last saved", 286);
    }

    public override Task ExecuteWith(RCE rce)
    {
      // With no active code, the command does nothing and completes.
      var code = rce.ActiveState.ActiveCode?.Code;
      if (code is not null)
      {
        if (code.HasStorage)
        {
          code.Load();
        }
        else
        {
          rce.NotifyWarning(LocalizeString("Script is not stored yet", 287));
        }
      }
      return Task.CompletedTask;
    }
  }
}
