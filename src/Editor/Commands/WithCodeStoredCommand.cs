/*
 * Base for commands acting on stored code: enabled only while editing active code that has
 * storage, disabled while initializing, idling or busy. StateScope adds CodeStorageChange to
 * AnyEditor.
 */
namespace RhinoCodeEditor.Editor.Commands
{
  abstract class WithCodeStoredCommand : WithEditorReadyCommand
  {
    protected WithCodeStoredCommand()
    { }

    public override StateScope StateScope { get; protected set; } = StateScope.AnyEditor | StateScope.CodeStorageChange;

    public override void UpdateState(RCE rce)
    {
      var activeState = rce.ActiveState;

      switch (activeState.CurrentState)
      {
        case EditorState.Initializing:
        case EditorState.Idling:
          Enabled = false;
          break;

        case EditorState.EditingCode:
          Enabled = activeState.ActiveCode != null && activeState.ActiveCode.Code.HasStorage;
          break;

        case EditorState.RestoringCode:
        case EditorState.PlayingCode:
        case EditorState.PlayingForeverCode:
        case EditorState.DebuggingCode:
        case EditorState.ProfilingCode:
          Enabled = false;
          break;

        // States not listed return early and keep the current Enabled value.
        default:
          return;
      }
    }
  }
}
