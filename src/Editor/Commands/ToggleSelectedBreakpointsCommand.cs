/*
 * Activates or deactivates the single breakpoint selected in the console's breakpoint view, acting
 * through the active script's debug controls.
 */
using System.Linq;
using System.Threading.Tasks;

using RhinoCodeEditor.Attributes;

using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.UI;

namespace RhinoCodeEditor.Editor.Commands;

#region snippet_regions

//[arkwright start "scriptEditor.Commands.ToggleSelectedBreakpoints"]
[CommandId("editor.toggleSelectedBreakpoints")]
//[arkwright end]

#endregion
internal sealed class ToggleSelectedBreakpointsCommand : WithCodeCommand
{
  /// <summary>
  /// As in the toggle for all breakpoints, the scope adds breakpoint changes next to AnyEditor,
  /// because UpdateState reads the script's breakpoint list.
  /// </summary>
  public override StateScope StateScope { get; protected set; } = //[arkwright inline highlight "scriptEditor.Commands.ToggleSelectedBreakpoints.StateScope"]
    StateScope.AnyEditor | StateScope.CodeDebuggerBreakpointsChange;

  public ToggleSelectedBreakpointsCommand()
  {
    Title = Localization.LocalizeString("Toggle Selected Breakpoints", 352);
    Description = Localization.LocalizeString("Toggle selected breakpoints", 353);
  }

  public override Task ExecuteWith(RCE rce)
  {
    var selectedBp = rce.Console.Breakpoints.DebugView.SelectedBreakpoint;
    if (selectedBp is not null)
    {
      // NB: It is possible to get a notification - but an object was released.
      var code = rce.ActiveState?.ActiveCode?.Code;

      if (code is not null && code.HasDebugControls)
      {
        var debugControls = code.DebugControls;
        // The selected breakpoint's own IsActive decides the direction. A selection with no active
        // script, or with a script lacking debug controls, does nothing.
        if(selectedBp.IsActive)
        {
          debugControls.Breakpoints.Deactivate(selectedBp);
        }
        else
        {
          debugControls.Breakpoints.Activate(selectedBp);
        }
      }
    }

    return Task.CompletedTask;
  }

  /// <summary>
  /// Enabled only when a breakpoint is selected, a script is active, that script has debug controls
  /// and WhereBreaks yields at least one breakpoint. For example, no selection gives false even
  /// when the script has breakpoints.
  /// </summary>
  public override void UpdateState(RCE rce)
  {
    var bp = rce.Console.Breakpoints.DebugView.SelectedBreakpoint;
    if (bp is not null)
    {
      var code = rce.ActiveState.ActiveCode?.Code;

      if (code is not null)
      {
        Enabled = code.HasDebugControls && code.DebugControls.Breakpoints.WhereBreaks(code).Any();
        return;
      }
    }
    
    Enabled = false;
  }
}
