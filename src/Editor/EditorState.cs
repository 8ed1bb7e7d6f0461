namespace RhinoCodeEditor.Editor;

/// <summary>
/// Initializing is zero, so a default value means the editor is still initializing.
/// </summary>
internal enum EditorState
{
    Initializing = 0,
    Idling = 1,

    EditingCode = 2,
    RestoringCode = 3,

    PlayingCode = 4,
    PlayingForeverCode = 5,

    DebuggingCode = 6,

    ProfilingCode = 7,
}
