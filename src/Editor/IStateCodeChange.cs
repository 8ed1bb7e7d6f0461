/*
 * Per-code change record: a flag for each kind of change to one code, debugger and profiler
 * transitions with the current frame, and AnyChanges to test whether anything changed.
 */
using Rhino.Runtime.Code.Execution;

namespace RhinoCodeEditor.Editor;

internal interface IStateCodeChange
{
    Guid Id { get; }

    bool ReadonlyChanged { get; }
    bool LockChanged { get; }

    bool TextChanged { get; }
    bool DiagnosticsChanged { get; }

    bool DiagnosticsReset { get; }

    bool StorageChanged { get; }
    bool ParamsChanged { get; }
    bool EnvironChanged { get; }

    bool DependentsChanged { get; }

    DebuggerStateChange DebuggerChange { get; }
    ExecFrame? DebuggerFrame { get; }
    bool DebuggerBreakpointsChanged { get; }
    bool DebuggerExpressionsChanged { get; }

    bool DebuggerLockedContextsChange { get; }

    ProfilerStateChange ProfilerChange { get; }

    bool AnyChanges();
}
