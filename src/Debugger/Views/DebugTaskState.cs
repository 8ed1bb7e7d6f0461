/*
 * Debug task states, valued 0 to 6, from Awaiting through paused and completed states to
 * Disconnected and Stopped.
 */
namespace RhinoCodeEditor.Debugger.Views;

public enum DebugTaskState : int
{
    Awaiting = 0,
    Paused = 1,
    PausedOnBreakPoint = 2,
    CompletedErrored = 3,
    Completed = 4,
    Disconnected = 5,
    Stopped = 6
}
