namespace RhinoCodeEditor.Editor.Commands;

/// <summary>
/// Base for commands that walk through past run results; they need at least one recorded run.
/// </summary>
internal abstract class WithDebugResultsCommand : WithCodeCommand
{
  protected WithDebugResultsCommand() { }

  public override void UpdateState(RCE rce)
  {
    base.UpdateState(rce);
    var code = rce.ActiveState.ActiveCode?.Code;
    if (code is not null && code.HasDebugControls)
    {
      // Narrows the base enablement and never widens it, so a command the base disables stays
      // disabled even when runs exist.
      Enabled &= code.DebugControls.Results.GetRunCount() > 0;
    }
  }

  /// <summary>
  /// The run count changes with the debugger (a run recorded, the results reset).
  /// </summary>
  public override StateScope StateScope { get; protected set; } =
    StateScope.AnyEditor | StateScope.CodeDebuggerChange;
}
