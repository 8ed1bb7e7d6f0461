/*
 * Expression debugger view that can also show a code with or without its private scope, show one
 * execution frame, and expand or collapse its items.
 */
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;

namespace RhinoCodeEditor.Debugger.Views;

internal interface IExpressionView : IDebuggerView
{
    void View(Rhino.Runtime.Code.Code code, bool includePrivateScope);

    void ViewFrame(Rhino.Runtime.Code.Code code, IDebugControls controls, ExecFrame frame);

    void ToggleExpanded(bool expanded);
}
