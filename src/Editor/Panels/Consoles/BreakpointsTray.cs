/*
 * Builds the Breakpoints console tray and places its command buttons in the header's left tray.
 * The view needs no setup when the debugger runs.
 */
using RhinoCodeEditor.Controls;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.UI;
using RhinoCodeEditor.Debugger.Views;
using RhinoCodeEditor.Editor.Commands;

namespace RhinoCodeEditor.Editor.Panels.Consoles
{
  internal sealed class BreakpointsTray : BaseConsoleDebuggerTray<BreakpointsView>
  {
    public override ConsoleTray TrayType => ConsoleTray.Breakpoints;

    public BreakpointsTray(ICommands cmds, CodeEditorLaunchOptions options) : base(
      cmds,
      Localization.LocalizeString("Breakpoints", 389),
      options, false)
    {
      // Each insert goes to index 0 and pushes earlier items right. The final order is:
      // toggle-selected, toggle-all, clear, separator, pause-on-exception, separator, then
      // whatever the base tray already holds.
      m_header.LeftTray.InsertSeparatorToTray(0, true);

      m_header.LeftTray.InsertToTray(0,
        cmds.Find<TogglePauseOnExceptionPolicyCommand>().CreateButton(true), false);
      
      m_header.LeftTray.InsertSeparatorToTray(0, true);

      m_header.LeftTray.InsertToTray(0,
        cmds.Find<ClearBreakpointsCommand>().CreateButton(true), false);

      m_header.LeftTray.InsertToTray(0,
        cmds.Find<ToggleBreakpointsCommand>().CreateButton(true), false);

      m_header.LeftTray.InsertToTray(0,
        cmds.Find<ToggleSelectedBreakpointsCommand>().CreateButton(true), false);
    }

    /// <summary>
    /// The breakpoints view needs no per-run setup, so this override does nothing.
    /// </summary>
    protected override void ViewRun(IDebugControls controls)
    {
    }
  }
}
