/*
 * Editor-ready rule, further limited to an editor launched embedded.
 */
namespace RhinoCodeEditor.Editor.Commands
{
  abstract class WithEditorReadyEmbeddedCommand : WithEditorReadyCommand
  {
    public override void UpdateState(RCE rce)
    {
      base.UpdateState(rce);
      Enabled = Enabled && rce.LaunchOptions.Embedded;
    }
  }
}
