/*
 * Thread row for the debugger task view, shown as its thread's name and id, with a helper that
 * builds localized detail text for native threads.
 */
using System.Linq;
using System.Text;
using Rhino.Runtime.Code.Execution;
using Rhino.UI;

namespace RhinoCodeEditor.Debugger.Views
{
  internal sealed class DebugThreadItem : DebugTaskItem
  {
    public static string GetThreadName(ExecThreadId threadId)
    {
      // For example, a thread named "Main" with id 1 displays as "Main 1".
      return $"{threadId.Name} {threadId.Id}";
    }

    public static bool TryGetThreadInfo(ExecThreadId threadId, out string info)
    {
      info = null;

      // An empty id gives no info, and only native ids reach the two-line managed and native id
      // text below.
      if (threadId == ExecThreadId.Empty)
        return false;

      if (threadId is ExecThreadIdNative native)
      {
        var sb = new StringBuilder();

        sb.Append(Localization.LocalizeString("Managed Thread Id: ", 5));
        sb.AppendLine(threadId.Id.ToString());
        sb.Append(Localization.LocalizeString("Native Thread Id: ", 6));
        sb.Append(native.NativeThreadId);

        info = sb.ToString();
        return true;
      }

      return false;
    }

    public ExecThread Thread { get; } = ExecThread.Empty;

    public DebugThreadItem(DebugTaskState state, ExecThread thread, bool current) : base(state, current)
    {
      Thread = thread;
      // This uses the argument, not the property default, so a null thread throws here.
      Values = new object[] { GetThreadName(thread.Id) };
    }
  }
}
