/*
 * Editor-ready rule, further limited to an editor not launched embedded.
 */
namespace RhinoCodeEditor.Editor.Commands
{
  abstract class WithEditorReadyNotEmbeddedCommand : WithEditorReadyCommand
  {
    public override void UpdateState(RCE rce)
    {
      base.UpdateState(rce);
      Enabled = Enabled && !rce.LaunchOptions.Embedded;
    }
  }
}
