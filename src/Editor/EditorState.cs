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

    // Names the views test the states by; each stands for the state it is set to.
    Uninitialized = -1,
    Executing = PlayingCode,
    ExecutingCode = PlayingCode,
    EmptyDocuments = Idling,
    Saved = EditingCode,
    Unsaved = RestoringCode,
    CanRun = PlayingCode,
    CanPause = DebuggingCode,
    Restored = EditingCode,
    PreviewShown = EditingCode,
    HistoryShown = RestoringCode,
    ConsoleShown = PlayingCode,
    FindCodeShown = PlayingForeverCode,
    FindInCodesShown = DebuggingCode,
    FindPreviewShown = ProfilingCode,
}
