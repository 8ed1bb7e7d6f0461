namespace RhinoCodeEditor.Editor;

/// <summary>
/// NoChange comes first, so a default value means nothing changed. Attached fires once per session.
/// Changed and Paused follow it, Detached ends the session, and Reset prepares the next one.
/// </summary>
internal enum DebuggerStateChange
{
    /// <summary>
    /// The status hasn't changed.
    /// </summary>
    NoChange,

    /// <summary>
    /// The debugger is attached to an active debug session. This is fired
    /// once and after a fresh debug session has been started.
    /// </summary>
    Attached,

    /// <summary>
    /// One or more property values on the debugger have changed.
    /// </summary>
    Changed,

    /// <summary>
    /// The debugger is paused at a breakpoint or the debugger is walking the source.
    /// </summary>
    Paused,

    /// <summary>
    /// The debugger is detached from an active debug session. This is fired if
    /// the connection to an active debug session has been finalized.
    /// </summary>
    Detached,

    /// <summary>
    /// The debugger has cleared it's internal values in preparation of a new debug session.
    /// </summary>
    Reset
}
