/*
 * Event data wrapping a failed Result; constructing it with a successful one throws
 * ArgumentException.
 */
using System;
using Rhino.Runtime.Code;

namespace RhinoCodeEditor.Editor.QuickAccess;

internal sealed class ExpandErrorArgs : EventArgs
{
  public Result Result { get; }
  public ExpandErrorArgs(Result result)
  {
    if (result.Success)
      throw new ArgumentException("result must be a failure");

    Result = result;
  }
}
