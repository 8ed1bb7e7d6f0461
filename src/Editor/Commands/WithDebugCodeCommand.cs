/*
 * Base for commands that are usable only while the debugger is paused.
 */
using Rhino.Runtime.Code.Execution.Debugging;

namespace RhinoCodeEditor.Editor.Commands;

internal abstract class WithDebugCodeCommand : WithCodeCommand
{
  protected WithDebugCodeCommand() { }

  /// <summary>
  /// In a debug session, Paused enables the command and Detached or Changed disables it. Any other
  /// debugger change leaves Enabled as it was. Outside debugging it is always false.
  /// </summary>
  public override void UpdateState(RCE rce)
  {
    var state = rce.ActiveState;
    var change = state.CurrentChange;

    if (state.CurrentState == EditorState.DebuggingCode)
    {
      switch (change.Code.DebuggerChange)
      {
        case DebuggerStateChange.Paused:
          Enabled = true;
          break;

        case DebuggerStateChange.Detached:
        case DebuggerStateChange.Changed:
          Enabled = false;
          break;
      } 
      return;
    }
    Enabled = false;
  }

  public override StateScope StateScope { get; protected set; } =
    StateScope.AnyEditor | StateScope.CodeDebuggerChange;
}
