/*
 * Frame row for the debugger view that keeps its thread, frame and current flag, shows only the
 * frame's name, and starts collapsed.
 */
using Rhino.Runtime.Code.Execution;

namespace RhinoCodeEditor.Debugger.Views
{
  internal sealed class DebugFrameItem : DebuggerViewItem
  {
    public ExecThread Thread { get; }
    public ExecFrame Frame { get; }
    public bool IsCurrent { get; }

    public DebugFrameItem(ExecThread thread, ExecFrame frame, bool current)
    {
      Thread = thread;
      Frame = frame;
      IsCurrent = current;
      // The frame name is read here, so the displayed value is fixed when the item is built.
      Values = new object[] { Frame.FrameId.Name };
      Expanded = false;
    }
  }
}
