/*
 * Gates commands on the workspace mode: they are enabled only while the active state uses a shared
 * workspace and the editor is idling or editing code. Initializing, restoring, playing, debugging
 * and profiling all disable them. The switch has no default case and the base UpdateState is not
 * called, so any other state leaves Enabled unchanged.
 */
namespace RhinoCodeEditor.Editor.Commands
{
    internal abstract class WithWorkspaceAllowedCommand : WithEditorReadyCommand
    {
        public override void UpdateState(RCE rce)
        {
            IState state = rce.ActiveState;
            EditorState currentState = state.CurrentState;

            switch (currentState)
            {
                case EditorState.Initializing:
                    Enabled = false;
                    break;
                case EditorState.Idling:
                case EditorState.EditingCode:
                    Enabled = state.SharedWorkspace;
                    break;

                case EditorState.RestoringCode:
                case EditorState.PlayingCode:
                case EditorState.PlayingForeverCode:
                case EditorState.DebuggingCode:
                case EditorState.ProfilingCode:
                    Enabled = false;
                    break;
            }
        }
    }
}
