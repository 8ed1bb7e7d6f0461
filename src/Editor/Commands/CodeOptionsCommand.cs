/*
 * Opens the language options dialog for the active script's language; the command is disabled
 * while a preview is showing.
 */
using System.Threading.Tasks;
using Eto.Forms;
using RhinoCodeEditor.Attributes;
using static Rhino.UI.Localization;

namespace RhinoCodeEditor.Editor.Commands
{
  [CommandId("editor.languageOptions", Keys.Shift | Keys.Comma, true, true)]
  sealed class CodeOptionsCommand : WithCodeCommand
  {
    public CodeOptionsCommand()
    {
      Title = LocalizeString("Language Options", 271);
      Description = LocalizeString("Open language options dialog", 272);
    }

    public override Task ExecuteWith(RCE rce)
    {
      // No dialog appears when there is no active code or when its language is null; the task
      // completes either way.
      var state = rce.ActiveState.ActiveCode;
      if (state is not null)
      {
        var language = state.Code.Language;
        if (language is not null)
        {
          Dialogs.LanguageOptionsDialog.ShowDialog(rce, language);
        }
      }

      return Task.CompletedTask;
    }

    public override void UpdateState(RCE rce)
    {
      base.UpdateState(rce);
      Enabled = Enabled && !rce.ActiveState.HasPreview;
    }
  }
}
