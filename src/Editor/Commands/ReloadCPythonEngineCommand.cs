/*
 * Reloads the runtime of the first editable Python 3 language. On success it logs and shows an
 * info message; on failure it logs the exception and notifies the user of an error. The command is
 * enabled only when the base rule allows it and an editable Python 3 language exists. Execution
 * also returns quietly if none is found at run time.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;
using Rhino.UI;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.reloadCPythonEngine")]
sealed class ReloadCPythonEngineCommand : WithLanguageRuntimeCommand {

  public ReloadCPythonEngineCommand () {
    Title = Localization.LocalizeString ("Reload Python 3 (CPython) Engine", 146);
    Description = Localization.LocalizeString (
      "Reloads Python 3 engine. This attempts to reload all imported python modules. " +
      "Use this when creating and testing a python module.", 228
    );
  }


  public override Task ExecuteWith (RCE rce) {
    var python3 = RCE.EditableLanguages.WherePasses (LanguageSpec.Python3).FirstOrDefault ();
    if (python3 is null) {
      return Task.CompletedTask;
    }

    try {
      // Exceptions from the reload are caught below, so a failed reload is reported instead of
      // escaping the returned task.
      python3.Runtime.Reload ();
      RhinoCode.Logger.Info ($"Successfully reloaded {python3} engine");
      rce.ShowInfo (Localization.LocalizeString ("Successfully Reloaded Python 3", 229));

    } catch (Exception error) {
      RhinoCode.Logger.Error ($"Error reloading {python3} engine | {error}");
      rce.NotifyError (Localization.LocalizeString ("Error Reloading Python 3", 369));
    }

    return Task.CompletedTask;
  }


  public override void UpdateState (RCE rce) {
    base.UpdateState (rce);

    // Uses the same spec filter as `ExecuteWith`, so the command is enabled exactly when execution
    // would find a language.
    Enabled = Enabled && RCE
      .EditableLanguages.WherePasses (LanguageSpec.Python3)
      .Any ();
  }
}
