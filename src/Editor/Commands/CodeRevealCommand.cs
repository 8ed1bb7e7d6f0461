/*
 * Shows the active script's file in the system file browser and warns when its storage is not a
 * local file. Availability is re-evaluated on editor changes and on storage changes.
 */
using System.Threading.Tasks;
using Eto.Forms;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.Attributes;
using static Rhino.UI.Localization;

namespace RhinoCodeEditor.Editor.Commands
{
  [CommandId("editor.revealCode", Keys.None, true, true)]
  sealed class CodeRevealCommand : WithCodeCommand
  {
    public override StateScope StateScope { get; protected set; } = StateScope.AnyEditor | StateScope.CodeStorageChange;

    public CodeRevealCommand()
    {
      Title = LocalizeString("Reveal in File Explorer", 282);
      Description = LocalizeString("Reveal active script in file explorer", 283);
    }

    public override Task ExecuteWith(RCE rce)
    {
      var state = rce.ActiveState.ActiveCode;
      if (state is not null)
      {
        // Codes without storage are ignored silently; only file URIs can be converted to a path.
        if (state.Code.HasStorage)
        {
          if (state.Code.Storage.Uri.IsFile)
          {
            RCE.OpenFileBrowser(state.Code.Storage.Uri.ToPath());
          }
          else
          {
            rce.NotifyWarning(LocalizeString("Script is not stored in a local file", 284));
          }
        }
      }
      return Task.CompletedTask;
    }

    public override void UpdateState(RCE rce)
    {
      base.UpdateState(rce);
      var state = rce.ActiveState;
      var code = state.ActiveCode?.Code;
      // With no active code, the base result stands unchanged. Otherwise the command is also
      // disabled during a preview or when the code has no storage.
      if (code is not null)
      {
        Enabled = Enabled && !state.HasPreview && code.HasStorage;
        return;
      }
    }
  }
}
