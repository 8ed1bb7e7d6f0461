/*
 * Two call-stack view callbacks: one passes the ContextIdentity whose lock was toggled, the other
 * the selected thread and frame.
 */
using Rhino.Runtime.Code.Execution;

namespace RhinoCodeEditor.Debugger.Views;

internal delegate void CallStackViewContextLockToggled(ContextIdentity contextId);
internal delegate void CallStackViewStackFrameSelectionChanged(ExecThread thread, ExecFrame frame);
