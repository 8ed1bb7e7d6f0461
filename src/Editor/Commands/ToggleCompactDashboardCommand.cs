/*
 * Flips the `CompactDashboard` option, then refreshes the command at once. It is highlighted while
 * compact mode is on and enabled only while the dashboard is shown. The command declares the
 * layout options scope.
 */
using System.Threading.Tasks;
using Eto.Forms;
using Rhino.UI;
using RhinoCodeEditor.Attributes;


namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.toggleCompactDashboard")]
sealed class ToggleCompactDashboardCommand : WithEditorReadyEmbeddedCommand {

  public override OptionsScope OptionsScope { get; protected set; } = OptionsScope.LayoutOptions;


  public ToggleCompactDashboardCommand () {
    Title = Localization.LocalizeString ("Toggle Compact Dashboard", 432);
    Description = Localization.LocalizeString (
      "Toggle using smaller icons on main toolbar",
      433
    );
  }


  public override Task ExecuteWith (RCE rce) {
    // `Enabled` isn't checked here, so the flag toggles even while the dashboard is hidden.
    rce.ActiveOptions.CompactDashboard = !rce.ActiveOptions.CompactDashboard;
    UpdateOptions (rce);
    return Task.CompletedTask;
  }


  public override void UpdateOptions (RCE rce) {
    // Replaces any enabled state from the base class; it follows `ShowDashboard`, which
    // `ToggleDashboardCommand` flips.
    Enabled = rce.ActiveOptions.ShowDashboard;
    Highlighted = rce.ActiveOptions.CompactDashboard;
  }
}
