/*
 * Base for commands usable once the editor is ready: enabled while idling or editing, and disabled
 * while initializing or while code restores, plays, debugs or profiles. States outside the switch
 * leave Enabled unchanged. Options updates do nothing and both scopes default to any.
 */
namespace RhinoCodeEditor.Editor.Commands
{
  abstract class WithEditorReadyCommand : BaseCommand
  {
    public override void UpdateOptions(RCE rce)
    { }

    public override void UpdateState(RCE rce)
    {
      switch (rce.ActiveState.CurrentState)
      {
        case EditorState.Initializing:
          Enabled = false;
          break;

        case EditorState.Idling:
        case EditorState.EditingCode:
          Enabled = true;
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

    public override OptionsScope OptionsScope { get; protected set; } = OptionsScope.Any;

    public override StateScope StateScope { get; protected set; } = StateScope.AnyEditor;

    protected WithEditorReadyCommand()
    { }
  }
}
