/*
 * Enabled from construction; the empty UpdateState means editor state changes never alter Enabled
 * here.
 */
namespace RhinoCodeEditor.Editor.Commands
{
  abstract class WithEnabledCommand : WithEditorReadyCommand
  {
    public override StateScope StateScope { get; protected set; }

    protected WithEnabledCommand()
    {
      Enabled = true;
    }

    public override void UpdateState(RCE rce)
    { }
  }
}
