/*
 * Lets the user pick a folder through the local storage site's dialog and saves it as the
 * "RootPath" setting. It then tells the user to restart Rhino. It returns early without changes
 * when the settings, the local site or a selected path is missing.
 */
using System.Threading.Tasks;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.Themes;


namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.setRhinoCodeRootPath")]
sealed class SetRhinoCodeDirectoryCommand : WithRhinoCodePluginCommand {

  public SetRhinoCodeDirectoryCommand () {
    Title = Localization.LocalizeString ("Set Scripting Root Path (.rhinocode)", 414);
    Description = Localization.LocalizeString (
      "This is where languages are initialized and packages are installed",
      415
    );
  }


  public override Task ExecuteWith (RCE rce) {
    var settings = GetSettings ();
    if (settings is null) {
      return Task.CompletedTask;
    }

    var contextSite = RhinoCode.StorageSites.LocalSite<Form> ();
    if (contextSite is null) { return Task.CompletedTask; }
    // The `using` declaration disposes the dialog on every return path below.
    using var folderDialog = contextSite.Open<Form> (rce, ThemeRegistry.StorageSiteTheme);

    var path = folderDialog.GetPath (Localization.LocalizeString ("Select Root Directory", 416));
    // A null path leaves the stored setting untouched.
    if (path is null) {
      return Task.CompletedTask;
    }

    // The picked path is converted with `ToPath` before being stored as a string.
    settings.SetString ("RootPath", path.ToPath ());
    rce.ShowInfo ("Scripting root changed. Restart Rhino");

    return Task.CompletedTask;
  }

}
