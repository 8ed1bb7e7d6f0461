/*
 * Holds the persisted editor window style of the workspace, written under the "window" key only
 * when it differs from WorkspaceEditorWindow.Empty.
 */
using System;

using Rhino.Runtime.Code.Serialization;

namespace RhinoCodeEditor.Editor
{
  internal class WorkspaceStyle : IEquatable<WorkspaceStyle>, ISerializable
  {
    public static WorkspaceStyle Empty { get; } = new WorkspaceStyle();

    public WorkspaceEditorWindow Window { get; set; } = WorkspaceEditorWindow.Empty;

    public static bool operator !=(WorkspaceStyle left, WorkspaceStyle right) => !(left == right);
    public static bool operator ==(WorkspaceStyle left, WorkspaceStyle right)
    {
      if (left is null) return right is null;
      return left.Equals(right);
    }

    /// <summary>
    /// If one side is null, the other is returned; two non-null styles give a new style whose
    /// Window is Empty.
    /// </summary>
    public static WorkspaceStyle operator &(WorkspaceStyle left, WorkspaceStyle right)
    {
      if (left is null || right is null)
        return left ?? right;

      return
        new WorkspaceStyle()
        {
        };
    }

    /// <summary>
    /// Gives the same result as &amp;: a null side returns the other, and otherwise a new style
    /// with an Empty window.
    /// </summary>
    public static WorkspaceStyle operator |(WorkspaceStyle left, WorkspaceStyle right)
    {
      if (left is null || right is null)
        return left ?? right;

      return
        new WorkspaceStyle()
        {
        };
    }

    /// <summary>
    /// Equality compares hash codes, which depend on Window alone: 17 * 23 = 391, plus the window's
    /// hash.
    /// </summary>
    public bool Equals(WorkspaceStyle other)
    {
      if (other is null) return false;
      return (GetHashCode() == other.GetHashCode());
    }
    public override bool Equals(object obj) => Equals(obj as WorkspaceStyle);

    public override int GetHashCode() => unchecked(17 * 23) + Window.GetHashCode();

    public void Read(IReader reader)
    {
      if (reader.TryRead("window", out WorkspaceEditorWindow window))
        Window = window;
    }

    public void Write(IWriter writer)
    {
      if (Window != WorkspaceEditorWindow.Empty)
        writer.Write("window", Window);
    }
  }
}
