/*
 * Debugger tray for the watch view. Its header holds buttons to toggle private-scope variables,
 * collapse the tray, and add or clear watch expressions. Besides the debug events handled by the
 * base class, it can show the code's variables with or without private scope, or a chosen frame.
 */
using Rhino.UI;
using RhinoCodeEditor.Editor.Commands;
using RhinoCodeEditor.Themes;
using RhinoCodeEditor.Debugger.Views;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code;

namespace RhinoCodeEditor.Editor.Panels.Consoles
{
    sealed class VariableWatchTray : BaseConsoleDebuggerTray<VariableWatchView>
    {
        public override ConsoleTray TrayType => ConsoleTray.Watch;

        public VariableWatchTray(ICommands cmds, CodeEditorLaunchOptions options) : base(cmds, Localization.LocalizeString("Watch", 395), options)
        {
            // Inserting at index 0 reverses the call order, leaving private-scope toggle,
            // collapse, separator, add, clear, separator.
            m_header.LeftTray.InsertSeparatorToTray(0, true);
            m_header.LeftTray.InsertToTray(0, cmds.Find<ClearWatchExpressionsCommand>().CreateButton(), false);
            m_header.LeftTray.InsertToTray(0, cmds.Find<AddWatchExpressionCommand>().CreateButton(), false);

            m_header.LeftTray.InsertSeparatorToTray(0, true);
            m_header.LeftTray.InsertToTray(0, cmds.Find<CollapseWatchTrayCommand>().CreateButton(), false);

            m_header.LeftTray.InsertToTray(0, cmds.Find<TogglePrivateScopeVariablesCommand>().CreateButton(), false);
        }

        public void View(Code code, bool includePrivateScope)
        {
            // Unlike the frame overload, this one leaves the context marker as it was.
            m_view.View(code, includePrivateScope);
        }

        public void View(Code code, ExecFrame frame)
        {
            // The marker takes the given frame's own context, not the current thread's top frame,
            // so a selected older frame is labelled with its own context.
            ViewRun(frame.ContextId);
            DebugView.ViewFrame(code, code.DebugControls, frame);
        }
    }
}
