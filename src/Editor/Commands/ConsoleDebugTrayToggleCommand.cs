/*
 * Console tray toggle that depends on debugging. It refreshes when any editor or the debugger's
 * breakpoints change. During a debug session it is always enabled. Otherwise the active code must
 * support debugging, in addition to whatever the base toggle allows.
 */
using RhinoCodeEditor.Editor.Panels;

namespace RhinoCodeEditor.Editor.Commands
{
    internal abstract class ConsoleDebugTrayToggleCommand : ConsoleTrayToggleCommand
    {
        /// <inheritdoc cref="ConsoleTrayToggleCommand.ConsoleTrayToggleCommand(ConsoleTray)"/>
        public ConsoleDebugTrayToggleCommand(ConsoleTray tray) : base(tray) { }

        /// <inheritdoc cref="StateScope"/>
        public override StateScope StateScope { get; protected set; }
            = StateScope.AnyEditor | StateScope.CodeDebuggerBreakpointsChange;

        /// <inheritdoc cref="Command.UpdateState(RCE)"/>
        public override void UpdateState(RCE rce)
        {
            base.UpdateState(rce);

            if (rce.ActiveState.CurrentState == EditorState.DebuggingCode)
            {
                Enabled = true;
            }
            else
            {
                // The &= keeps the base result. With no active code the null-coalescing yields
                // false, so the toggle is disabled.
                Enabled &= rce.ActiveState.ActiveCode?.Code.CanDebug ?? false;
            }
        }
    }
}
