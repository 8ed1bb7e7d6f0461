/*
 * Debugger tray for the variables view, with header buttons to toggle private-scope variables and
 * collapse the tray. It adds two ways to show variables: for the code with or without private
 * scope, or for one chosen frame.
 */
using Rhino.UI;
using RhinoCodeEditor.Editor.Commands;
using RhinoCodeEditor.Themes;
using RhinoCodeEditor.Debugger.Views;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Execution;

namespace RhinoCodeEditor.Editor.Panels.Consoles
{
    sealed class VariablesTray : BaseConsoleDebuggerTray<VariablesView>
    {
        public override ConsoleTray TrayType => ConsoleTray.Variables;

        public VariablesTray(ICommands cmds, CodeEditorLaunchOptions options) : base(cmds, Localization.LocalizeString("Variables", 394), options)
        {
            m_header.LeftTray.InsertSeparatorToTray(0, true);
            // Index-0 inserts leave the order private-scope toggle, collapse, separator.
            m_header.LeftTray.InsertToTray(0, cmds.Find<CollapseVariablesTrayCommand>().CreateButton(), false);
            m_header.LeftTray.InsertToTray(0, cmds.Find<TogglePrivateScopeVariablesCommand>().CreateButton(), false);
        }

        public void View(Code code, bool includePrivateScope)
        {
            m_view.View(code, includePrivateScope);
        }

        public void View(Code code, ExecFrame frame)
        {
            // The marker is labelled with this frame's context before the view shows the frame.
            ViewRun(frame.ContextId);
            DebugView.ViewFrame(code, code.DebugControls, frame);
        }
    }
}
