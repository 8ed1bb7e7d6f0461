/*
 * Base row for debugger task views, holding the task's state and whether it is the current task;
 * subclasses may change both.
 */
using Rhino.Runtime.Code.Execution.Debugging;

namespace RhinoCodeEditor.Debugger.Views
{
  internal abstract class DebugTaskItem : DebuggerViewItem
  {
    public DebugTaskState State { get; protected set; }
    public bool IsCurrent { get; protected set; }

    protected DebugTaskItem(DebugTaskState state, bool current)
    {
      State = state;
      IsCurrent = current;
    }
  }
}
