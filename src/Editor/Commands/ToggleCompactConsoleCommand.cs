/*
 * Flips the `CompactConsole` option on the active options, then calls `UpdateOptions` at once so
 * `Highlighted` matches the new value. The command declares the layout options scope.
 */
using System.Threading.Tasks;
using Eto.Forms;
using Rhino.UI;
using RhinoCodeEditor.Attributes;


namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.toggleCompactConsole")]
sealed class ToggleCompactConsoleCommand : WithEditorReadyEmbeddedCommand {

  public override OptionsScope OptionsScope { get; protected set; } = OptionsScope.LayoutOptions;


  public ToggleCompactConsoleCommand () {
    Title = Localization.LocalizeString ("Toggle Compact Console", 428);
    Description = Localization.LocalizeString (
      "Toggle moving the console selector tabs to status tray area",
      429
    );
  }


  public override Task ExecuteWith (RCE rce) {
    rce.ActiveOptions.CompactConsole = !rce.ActiveOptions.CompactConsole;
    UpdateOptions (rce);
    return Task.CompletedTask;
  }


  /// <summary>
  /// Only the highlight is refreshed here; whether the command is enabled is left to the base
  /// class.
  /// </summary>
  public override void UpdateOptions (RCE rce) {
    Highlighted = rce.ActiveOptions.CompactConsole;
  }
}
