/*
 * Base for commands that need code in the editor: enabled only while editing, with code present,
 * no preview and no group run, reacting to state changes from any editor.
 */
namespace RhinoCodeEditor.Editor.Commands;
/// <summary>
/// Abstract base class representing a code command.
/// </summary>
abstract class WithCodeCommand : WithEditorReadyCommand {

    public override void UpdateState(RCE rce) {
        var state = rce.ActiveState;
        // States not listed leave Enabled unchanged.
        switch (state.CurrentState) {
            case EditorState.PlayingCode:
            case EditorState.PlayingForeverCode:
            case EditorState.DebuggingCode:
            case EditorState.ProfilingCode:
            case EditorState.RestoringCode:
                Enabled = false;
                break;
            case EditorState.EditingCode:
                // All three must hold; an open preview keeps it disabled even while editing.
                Enabled = !state.HasPreview && !state.IsGroupExecuting && state.HasCode;
                break;
            case EditorState.Initializing:
            case EditorState.Idling:
                Enabled = false;
                break;
        }
    }

    public override StateScope StateScope { get; protected set; } = Editor.StateScope.AnyEditor;
}
