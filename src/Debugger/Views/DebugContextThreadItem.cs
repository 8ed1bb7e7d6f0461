/*
 * Context list item that also keeps the execution thread it was built for, next to the base
 * context, task state and current flag.
 */
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;

namespace RhinoCodeEditor.Debugger.Views
{
  internal sealed class DebugContextThreadItem : DebugContextItem
  {
    public ExecThread Thread { get; } = ExecThread.Empty;

    public DebugContextThreadItem(ContextIdentity context, DebugTaskState state, ExecThread thread, bool current)
      : base(context, state, current)
    {
      Thread = thread;
    }
  }
}
