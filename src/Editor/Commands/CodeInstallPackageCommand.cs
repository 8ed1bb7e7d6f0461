/*
 * Registers an editor command that opens the package install dialog, modal, for the active script.
 * The command is enabled only when that script has an environment and no preview is showing. It is
 * re-evaluated on any editor change and on code environment changes.
 */
using System.Threading.Tasks;
using Eto.Forms;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Editor.Dialogs;
using static Rhino.UI.Localization;

namespace RhinoCodeEditor.Editor.Commands
{
  [CommandId("editor.addPackage", Keys.None, true, true)]
  sealed class CodeInstallPackageCommand : WithCodeCommand
  {
    public override StateScope StateScope { get; protected set; } =
      StateScope.AnyEditor | StateScope.CodeEnvironChange;

    public CodeInstallPackageCommand()
    {
      Title = LocalizeString("Install Package", 499);
      Description = LocalizeString("Install a third-party package for this script", 501);
    }

    public override Task ExecuteWith(RCE rce)
    {
      var code = rce.ActiveState.ActiveCode?.Code;
      if (code is not null)
        new InstallPackageDialog(rce, code).ShowModal();
      return Task.CompletedTask;
    }

    public override void UpdateState(RCE rce)
    {
      base.UpdateState(rce);
      var state = rce.ActiveState;
      // The checks start from the base result, so they can only narrow it; a null active code
      // fails the property pattern and disables the command.
      Enabled = Enabled &&
                !state.HasPreview && state.ActiveCode?.Code is {HasEnviron: true};
    }
  }
}
