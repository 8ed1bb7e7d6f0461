/*
 * Builds the Call Stack console tray. It shows a code's debugger frames, marks locked contexts,
 * and keeps the count of items in the title. View is called when code first starts debugging, and
 * OnDebugUpdated on each later debugger update.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.UI;
using RhinoCodeEditor.Debugger.Views;
using RhinoCodeEditor.Editor.Commands;
using System.Collections.Generic;

namespace RhinoCodeEditor.Editor.Panels.Consoles
{
  internal sealed class CallStackTray : BaseConsoleDebuggerTray<CallStackView>
  {
    public override ConsoleTray TrayType => ConsoleTray.CallStack;

    public CallStackTray(ICommands cmds, CodeEditorLaunchOptions options) : base(
      cmds,
      Localization.LocalizeString("Call Stack", 390),
      options, true)
    {
      // The separator goes in first, so the lock-toggle button inserted at index 0 ends up left of
      // it.
      m_header.LeftTray.InsertSeparatorToTray(0, true);

      m_header.LeftTray.InsertToTray(0, cmds.Find<ToggleLockingContextsCommand>()
        .CreateButton(true), false);
    }

    public void RefreshLocksVisibility(bool showLocks)
    {
      m_view.RefreshLocksVisibility(showLocks);
    }

    public void View(Code code, IEnumerable<ContextIdentity> lockedContexts, bool showLocks)
    {
      // Runs the base per-run setup before the view is filled with frames.
      ViewRun(code.DebugControls);

      DebugView.View(code, code.DebugControls);
      // Locks are applied after the frames are loaded, so they can mark the items that now exist.
      DebugView.RefreshLocks(lockedContexts, showLocks);

      ResetTitle();
    }

    public void OnDebugUpdated(Code code, IEnumerable<ContextIdentity> lockedContexts, bool showLocks)
    {
      DebugView.OnDebugUpdated(code, code.DebugControls);
      DebugView.RefreshLocks(lockedContexts, showLocks);
      ResetTitle();
    }

    private void ResetTitle()
    {
      // The title is reset last so it counts the refreshed items. For example, three frames give
      // "Call Stack (3 Items)".
      Title = string.Format(Localization.LocalizeString("Call Stack ({0} Items)", 751), DebugView.Count);
    }
  }
}
