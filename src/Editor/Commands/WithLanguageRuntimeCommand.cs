/*
 * Initialized-editor rule narrowed to the idle and editing states, so busy states also disable it.
 */
namespace RhinoCodeEditor.Editor.Commands
{
  abstract class WithLanguageRuntimeCommand : WithInitCommand
  {
    public override void UpdateState(RCE rce)
    {
      base.UpdateState(rce);
      Enabled = Enabled && ((rce.ActiveState.CurrentState == EditorState.Idling) ||
                            (rce.ActiveState.CurrentState == EditorState.EditingCode));
    }
  }
}
