/*
 * Shows a navigable hierarchy in a ControlTree placed in the header panel's container, and relays
 * the tree's selection events as this tray's SelectionChanged, with the tray as sender. The tray
 * counts as having content only while the tree's data store holds items, and clearing sets that
 * store to null. Subclasses fill the tree with BrowserTreeItem nodes and can record expansion per
 * Uri.
 */
using Eto.Forms;

using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Themes;

using System;
using System.Collections.Generic;

namespace RhinoCodeEditor.Editor.Panels.Browsers;

/// <summary>
/// Provides a tree-based implementation of the base browser tray for navigating hierarchical
/// structures such as file systems or assemblies. This class implements common tree functionality
/// including navigation, expansion state management, and selection handling.
/// </summary>
internal abstract class BaseBrowserTreeTray : BaseBrowserTray
{
    public event EventHandler SelectionChanged;
    /// <summary>
    /// A null data store makes the comparison false, so a cleared or empty tree reports no content.
    /// </summary>
    public override bool HasContent => m_treeControl.DataStore?.Count > 0;

    #region Variables
    protected readonly ControlTree m_treeControl = new()
    {
        RowHeight = Theme.ItemHeight
    };

    /// <summary>
    /// Keyed by node Uri; ClearTree leaves it untouched.
    /// </summary>
    protected readonly Dictionary<Uri, bool> m_expandStates = [];
    #endregion

    protected BaseBrowserTreeTray(string header) : base(header)
    {
        m_treeControl.SelectionChanged += OnTreeSelectionChanged;
        m_container.Content = m_treeControl;
    }

    #region implementations
    protected override void ClearContents() => ClearTree();
    protected void ClearTree()
    {
        m_treeControl.DataStore = null;
    }

    /// <summary>
    /// Lets subclasses raise SelectionChanged after changing the selection in code, through the
    /// same overridable handler.
    /// </summary>
    protected void OnSelectionChanged()
    {
        OnTreeSelectionChanged(this, new EventArgs());
    }

    protected virtual void OnTreeSelectionChanged(object sender, EventArgs e)
    {
        SelectionChanged?.Invoke(this, e);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Unhooked first so no selection events reach this tray while the tree is torn down.
            m_treeControl.SelectionChanged -= OnTreeSelectionChanged;
            m_treeControl.DataStore = null;
            m_treeControl.Dispose();
            Content = null;
        }
        base.Dispose(disposing);
    }

    public class BrowserTreeItem : TreeGridItem
    {
        public Uri Uri { get; protected set; }
        public Eto.Drawing.Image Image { get; protected set; }
        public string Title { get; protected set; }
        public bool Visible { get; set; } = true;

        /// <summary>
        /// Drops only the child nodes.
        /// </summary>
        public virtual void Reset()
        {
            Children.Clear();
        }
    }
    #endregion
}
