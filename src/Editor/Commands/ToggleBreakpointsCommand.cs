/*
 * Switches all breakpoints of the active script on or off as a group. The title always names the
 * action a click would take.
 */
using System.Linq;
using System.Threading.Tasks;

using RhinoCodeEditor.Attributes;

using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.UI;

namespace RhinoCodeEditor.Editor.Commands;

#region snippet_regions

//[arkwright start "scriptEditor.Commands.ToggleBreakpoints"]
[CommandId("editor.toggleBreakpoints")]
//[arkwright end]

#endregion
internal sealed class ToggleBreakpointsCommand : WithCodeCommand
{
  /// <summary>
  /// Adds CodeDebuggerBreakpointsChange next to AnyEditor, because UpdateState depends on the
  /// script's breakpoint list and on whether those breakpoints are active.
  /// </summary>
  public override StateScope StateScope { get; protected set; } = //[arkwright inline highlight "scriptEditor.Commands.ToggleBreakpoints.StateScope"]
    StateScope.AnyEditor | StateScope.CodeDebuggerBreakpointsChange;

  public ToggleBreakpointsCommand()
  {
    Title = Localization.LocalizeString("Toggle Breakpoints", 25);
    Description = Title;
  }

  public override Task ExecuteWith(RCE rce)
  {
    // NB: It is possible to get a notification - but an object was released.
    var code = rce.ActiveState?.ActiveCode?.Code;

    if (code is not null && code.HasDebugControls)
    {
      var debugControls = code.DebugControls;

      // AreActive decides the direction: active breakpoints are deactivated, otherwise they are
      // activated. A script without debug controls is left alone.
      if (debugControls.Breakpoints.AreActive(code))
      {
        debugControls.Breakpoints.Deactivate(code);
      }
      else
      {
        debugControls.Breakpoints.Activate(code);
      }
    }

    return Task.CompletedTask;
  }

  public override void UpdateState(RCE rce)
  {
    var code = rce.ActiveState.ActiveCode?.Code;

    if (code is not null && code.HasDebugControls)
    {
      var debugControls = code.DebugControls;
      // Enabled only when WhereBreaks yields at least one breakpoint. For example, a script with
      // two active breakpoints shows "Disable Breakpoints". While disabled, Title keeps its last
      // text.
      Enabled = debugControls.Breakpoints.WhereBreaks(code).Any();

      if (Enabled)
      {
        var active = debugControls.Breakpoints.AreActive(code);
        Title = active ? Localization.LocalizeString("Disable Breakpoints", 733) : Localization.LocalizeString("Enable Breakpoints", 734);
        Description = Title;
      }
    }
    else
    {
      Enabled = false;
    }
  }
}
