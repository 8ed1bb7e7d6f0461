/*
 * Flips the `CompactTabs` option on the active options, then calls `UpdateOptions` at once so
 * `Highlighted` matches the new value. The command declares the layout options scope.
 */
using System.Threading.Tasks;
using Eto.Forms;
using Rhino.UI;
using RhinoCodeEditor.Attributes;


namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.toggleCompactScriptTabs")]
sealed class ToggleCompactScriptTabsCommand : WithEditorReadyEmbeddedCommand {

  public override OptionsScope OptionsScope { get; protected set; } = OptionsScope.LayoutOptions;


  public ToggleCompactScriptTabsCommand () {
    Title = Localization.LocalizeString ("Toggle Compact Script Tabs", 438);
    Description = Localization.LocalizeString (
      "Toggle only showing script tabs when there is more than one script open",
      439
    );
  }


  public override Task ExecuteWith (RCE rce) {
    rce.ActiveOptions.CompactTabs = !rce.ActiveOptions.CompactTabs;
    UpdateOptions (rce);
    return Task.CompletedTask;
  }


  /// <summary>
  /// Only the highlight is refreshed here; whether the command is enabled is left to the base
  /// class.
  /// </summary>
  public override void UpdateOptions (RCE rce) {
    Highlighted = rce.ActiveOptions.CompactTabs;
  }
}
