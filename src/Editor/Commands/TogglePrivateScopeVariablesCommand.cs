/*
 * Flips whether the debugger shows private-scope variables. The title and description are built
 * from ExpressionViewItem.NON_PUBLIC_NAME.
 */
using System.Threading.Tasks;

using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Debugger.Views;

using Rhino.UI;

namespace RhinoCodeEditor.Editor.Commands;

#region snippet_regions

//[arkwright start "scriptEditor.Commands.TogglePrivateScopeVariables"]
[CommandId("editor.togglePrivateScopeVars")]
//[arkwright end]

#endregion
internal sealed class TogglePrivateScopeVariablesCommand : WithDebugCodeCommand
{
  public TogglePrivateScopeVariablesCommand()
  {
    Title = string.Format(Localization.LocalizeString("Toggle {0} Variables", 274), ExpressionViewItem.NON_PUBLIC_NAME);
    Description = string.Format(Localization.LocalizeString("Toggle visibility of {0} variables", 331), ExpressionViewItem.NON_PUBLIC_NAME);
  }

  public override Task ExecuteWith(RCE rce)
  {
    rce.ActiveState.ShowPrivateScopeVariables = !rce.ActiveState.ShowPrivateScopeVariables;
    return Task.CompletedTask;
  }

  /// <summary>
  /// Enabling comes from the debug base, so the command is active only while paused in a debug
  /// session. It is highlighted while ShowPrivateScopeVariables is on.
  /// </summary>
  public override void UpdateState(RCE rce)
  {
    base.UpdateState(rce);
    Highlighted = rce.ActiveState.ShowPrivateScopeVariables;
  }
}
