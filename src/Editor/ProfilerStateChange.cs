/*
 * Profiler transitions a code change can report, with NoChange when the profiler state did not
 * move.
 */
namespace RhinoCodeEditor.Editor;

internal enum ProfilerStateChange
{
    NoChange,
    Started,
    Changed,
    Stopped,
    Reset
}
