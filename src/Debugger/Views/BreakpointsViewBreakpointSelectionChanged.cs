/*
 * Delegate that passes one DebugBreakpoint, used for selection changes in a breakpoints view.
 */
using Rhino.Runtime.Code.Execution.Debugging;

namespace RhinoCodeEditor.Debugger.Views;

internal delegate void BreakpointsViewBreakpointSelectionChanged(DebugBreakpoint breakpoint);
