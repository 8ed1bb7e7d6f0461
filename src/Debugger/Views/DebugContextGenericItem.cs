/*
 * Concrete context list item that adds nothing to its base and forwards context, task state and
 * current flag unchanged.
 */
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;

namespace RhinoCodeEditor.Debugger.Views
{
  internal sealed class DebugContextGenericItem : DebugContextItem
  {
    public DebugContextGenericItem(ContextIdentity context, DebugTaskState state, bool current)
      : base(context, state, current)
    { }
  }
}
