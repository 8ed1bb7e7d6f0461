/*
 * Clears the stored "RootPath" setting and tells the user to restart Rhino. The command is enabled
 * when the current scripting directory differs from the default or a "RootPath" value is stored.
 * If the settings are unavailable, execution does nothing.
 */
using System.Threading.Tasks;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.UI;
using RhinoCodeEditor.Attributes;


namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.resetRhinoCodeRootPath")]
sealed class ResetRhinoCodeDirectoryCommand : WithRhinoCodePluginCommand {

  public ResetRhinoCodeDirectoryCommand () {
    Title = Localization.LocalizeString ("Reset Scripting Root Path (.rhinocode)", 236);
    Description = Localization.LocalizeString ("Resets path back to default", 400);
  }


  public override Task ExecuteWith (RCE rce) {
    var settings = GetSettings ();
    if (settings is not null) {
      // The setting is overwritten with null, and the change is only reported; the running
      // directory is not changed here.
      settings.SetString ("RootPath", null);
      rce.ShowInfo ("Scripting root changed. Restart Rhino");
    }

    return Task.CompletedTask;
  }


  public override void UpdateState (RCE rce) {
    base.UpdateState (rce);

    var hasChanged = RhinoCode.Directory != RhinoCode.DefaultDirectory;

    var settings = GetSettings ();
    // Null settings fall through `??` to false, so only the directory comparison can then enable
    // the command.
    var hasSetting = (settings?.TryGetString ("RootPath", out _)) ?? false;
    Enabled = Enabled && (hasChanged || hasSetting);
  }
}
