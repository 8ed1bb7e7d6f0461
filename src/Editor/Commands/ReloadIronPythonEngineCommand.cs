/*
 * Reloads the runtime of the first editable IronPython 2 language. On success it logs and shows an
 * info message; on failure it logs the exception and notifies an error. The command is enabled
 * only when the base rule allows it and an editable IronPython 2 language exists. Execution also
 * returns quietly if none is found at run time.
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

[CommandId("editor.reloadIronPythonEngine")]
sealed class ReloadIronPythonEngineCommand : WithLanguageRuntimeCommand {

  public ReloadIronPythonEngineCommand () {
    Title = Localization.LocalizeString ("Reload Python 2 (IronPython) Engine", 370);
    Description = Localization.LocalizeString (
      "Reloads IronPython 2 engine. This attempts to reload all imported python modules. " +
      "Use this when creating and testing a python module.", 371
    );
  }


  public override Task ExecuteWith (RCE rce) {
    var python2 = RCE.EditableLanguages.WherePasses (LanguageSpec.IronPython2).FirstOrDefault ();
    if (python2 is null) {
      return Task.CompletedTask;
    }

    try {
      // Exceptions from the reload are caught below, so a failure is logged and reported instead
      // of escaping the returned task.
      python2.Runtime.Reload ();
      RhinoCode.Logger.Info ($"Successfully reloaded {python2} engine");
      rce.ShowInfo (Localization.LocalizeString ("Successfully Reloaded Python 2", 372));

    } catch (Exception error) {
      RhinoCode.Logger.Error ($"Error reloading {python2} engine | {error}");
      rce.NotifyError (Localization.LocalizeString ("Error Reloading Python 2", 373));
    }

    return Task.CompletedTask;
  }


  public override void UpdateState (RCE rce) {
    base.UpdateState (rce);

    // Mirrors the filter in `ExecuteWith`, so the command is enabled exactly when execution would
    // find a language.
    Enabled = Enabled && RCE
      .EditableLanguages.WherePasses (LanguageSpec.IronPython2)
      .Any ();
  }
}
