/*
 * Contract for a debugger panel. View shows a code's debug data, and the panel is told when a
 * debug session starts, updates and stops, each call getting the code and its debug controls.
 * Clear empties it, and SelectionChanged reports picks.
 */
using Rhino.Runtime.Code.Execution.Debugging;

namespace RhinoCodeEditor.Debugger.Views;

internal interface IDebuggerView
{
    event EventHandler<EventArgs> SelectionChanged;

    /// <summary>
    /// Gets the number of items.
    /// </summary>
    /// <value>The count.</value>
    int Count { get; }

    void View(Rhino.Runtime.Code.Code code, IDebugControls controls);

    void OnDebugStarted(Rhino.Runtime.Code.Code code, IDebugControls controls);

    void OnDebugUpdated(Rhino.Runtime.Code.Code code, IDebugControls controls);

    void OnDebugStopped(Rhino.Runtime.Code.Code code, IDebugControls controls);

    void Clear();
}
