using Eto.Forms;

using Rhino.Runtime.Code.Execution.Debugging;

using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Debugger.Views;

/// <summary>
/// Base of the debugger panels: a tree grid that is handed the code and its debug controls.
/// </summary>
internal abstract class DebuggerView : BaseTreeGridView, IDebuggerView
{
    public abstract int Count { get; }

    public abstract void View(Rhino.Runtime.Code.Code code, IDebugControls controls);

    public virtual void OnDebugStarted(Rhino.Runtime.Code.Code code, IDebugControls controls) { }

    public virtual void OnDebugUpdated(Rhino.Runtime.Code.Code code, IDebugControls controls) { }

    public virtual void OnDebugStopped(Rhino.Runtime.Code.Code code, IDebugControls controls) { }

    public abstract void Clear();
}

/// <summary>
/// Debugger panel whose rows hang under one root item, the grid's data store.
/// </summary>
internal abstract class DebuggerItemView<TItem, TRoot> : DebuggerView
    where TItem : ITreeGridItem
    where TRoot : TreeGridItem, new()
{
    protected TRoot m_root = new();

    protected DebuggerItemView()
    {
        ShowHeader = false;
        DataStore = m_root;
    }

    public override int Count => m_root.Children.Count;

    public override void Clear()
    {
        m_root.Children.Clear();
        ReloadData();
    }

    protected virtual void FixWidths() { }
}

/// <summary>
/// A row of a debugger panel.
/// </summary>
internal class DebuggerViewItem : TreeGridItem, IThemeable
{
    public virtual void UpdateTheme() { }
}
