/*
 * Flips the `ShowDashboard` option and refreshes its own highlight at once. The command declares
 * the layout options scope.
 */
using System.Threading.Tasks;
using Eto.Forms;
using Rhino.UI;
using RhinoCodeEditor.Attributes;


namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.toggleDashboard")]
sealed class ToggleDashboardCommand : WithEditorReadyEmbeddedCommand {

  public override OptionsScope OptionsScope { get; protected set; } = OptionsScope.LayoutOptions;


  public ToggleDashboardCommand () {
    Title = Localization.LocalizeString ("Toggle Dashboard", 443);
    Description = Localization.LocalizeString ("Toggle main script editor toolbar visiblity", 444);
  }


  public override Task ExecuteWith (RCE rce) {
    rce.ActiveOptions.ShowDashboard = !rce.ActiveOptions.ShowDashboard;
    UpdateOptions (rce);
    return Task.CompletedTask;
  }


  /// <summary>
  /// Only this command is refreshed here, although `ToggleCompactDashboardCommand` derives its
  /// enabled state from the same flag.
  /// </summary>
  public override void UpdateOptions (RCE rce) {
    Highlighted = rce.ActiveOptions.ShowDashboard;
  }
}
