/*
 * Flips the editor state's ShowContextLocks flag and mirrors that flag in the command's highlight.
 */
using System.Threading.Tasks;

using RhinoCodeEditor.Attributes;
using Rhino.UI;

namespace RhinoCodeEditor.Editor.Commands;

#region snippet_regions

//[arkwright start "scriptEditor.Commands.ToggleLockingContexts"]
[CommandId("editor.toggleShowContextLocks")]
//[arkwright end]

#endregion
internal sealed class ToggleLockingContextsCommand : WithDebugCodeCommand
{
  public ToggleLockingContextsCommand()
  {
    Title = Localization.LocalizeString("Toggle Follow Locks", 735);
    Description = Localization.LocalizeString("Toggle locks that allow following specific runs in debugger", 736);
  }

  public override Task ExecuteWith(RCE rce)
  {
    rce.ActiveState.ShowContextLocks = !rce.ActiveState.ShowContextLocks;
    return Task.CompletedTask;
  }

  /// <summary>
  /// The base enables this only while debugging and paused. Highlighted then follows
  /// ShowContextLocks, so the button shows whether locks are on.
  /// </summary>
  public override void UpdateState(RCE rce)
  {
    base.UpdateState(rce);
    Highlighted = rce.ActiveState.ShowContextLocks;
  }
}
