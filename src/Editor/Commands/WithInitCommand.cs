/*
 * Base for commands available once initialization ends: disabled only in Initializing and enabled
 * in every other state. Options updates are ignored and both scopes default to any.
 */
namespace RhinoCodeEditor.Editor.Commands
{
  abstract class WithInitCommand : BaseCommand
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

        default:
          Enabled = true;
          break;
      }
    }

    public override OptionsScope OptionsScope { get; protected set; } = OptionsScope.Any;

    public override StateScope StateScope { get; protected set; } = StateScope.AnyEditor;

    protected WithInitCommand()
    { }
  }
}
