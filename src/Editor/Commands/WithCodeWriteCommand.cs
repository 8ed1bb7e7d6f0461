/*
 * Commands that modify code: the editor-ready rule, plus no preview, no group execution, and
 * writable stored active code.
 */
namespace RhinoCodeEditor.Editor.Commands
{
  abstract class WithCodeWriteCommand : WithEditorReadyCommand
  {
    protected WithCodeWriteCommand()
    { }

    public override StateScope StateScope { get; protected set; } = StateScope.AnyEditor | StateScope.CodeReadonlyChange | StateScope.CodeStorageChange;

    public override void UpdateState(RCE rce)
    {
      base.UpdateState(rce);

      var activeState = rce.ActiveState;
      // ReadOnly == false is false when there is no active code, so a null ActiveCode disables the
      // command.
      Enabled = Enabled && !activeState.HasPreview &&
                           !activeState.IsGroupExecuting &&
                            (activeState.ActiveCode?.ReadOnly == false &&
                             activeState.ActiveCode.Code.HasStorage);
    }
  }
}
