/*
 * Shows code diagnostics as a flat list with a severity icon on each item. Set stores the full
 * list, and Reset rebuilds the visible items from it, keeping only diagnostics that match the
 * given options. Theme changes reload the icons and apply them to the existing items. Selecting an
 * item raises SelectionChanged. A right-click opens a menu that copies the messages of the
 * selected items.
 */
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Themes;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Languages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RhinoCodeEditor.Editor.Panels.Consoles
{
  internal sealed class DiagnosticsTray : BaseConsoleTray
  {
    private readonly TreeGridItem _root;
    private readonly ControlTree _treeControl;
    private readonly GridColumn _itemsColumn;
    /// <summary>
    /// Holds the whole unfiltered set, so Reset can filter again with new options without the
    /// diagnostics being supplied again.
    /// </summary>
    private readonly List<Diagnostic> _diagnostics;
    private readonly ContextMenu _ctxMenu;
    private readonly ButtonMenuItem _copyMessageMenu;
    private Icon _errorIcon;
    private Icon _warningIcon;
    private Icon _infoIcon;

    public override ConsoleTray TrayType => ConsoleTray.Diagnostics;
    /// <summary>
    /// Counts the visible, filtered items, not every stored diagnostic.
    /// </summary>
    public int Count => _root.Children.Count;

    public event EventHandler<DiagnosticsTraySelectionChangedArgs> SelectionChanged;

    public DiagnosticsTray(ICommands cmds, CodeEditorLaunchOptions options)
      : base(Rhino.UI.Localization.LocalizeString("Problems", 0), options)
    {
      _diagnostics = new List<Diagnostic>();
      _root = new TreeGridItem();
      _itemsColumn = new GridColumn
      {
        DataCell = new ImageTextCell(0, 1),
        Editable = false,
      };
      _treeControl = new ControlTree
      {
        ShowHeader = false,
        AllowMultipleSelection = true,
        DataStore = _root,
      };
      _treeControl.Columns.Add(_itemsColumn);
      _treeControl.SelectionChanged += OnTreeSelectionChanged;

      _copyMessageMenu = new ButtonMenuItem { Text = Rhino.UI.Localization.LocalizeString("Copy Message", 0) };
      _copyMessageMenu.Click += OnCopySelectedValue;
      _ctxMenu = new ContextMenu { Items = { _copyMessageMenu } };

      m_container.Content = _treeControl;
    }

    public void BeginDiagnoseProgress()
    {
      BeginRefresh();
    }

    /// <summary>
    /// Replaces the stored set and redraws it. An empty sequence leaves the list empty.
    /// </summary>
    public void Set(IEnumerable<Diagnostic> diagnostics, DiagnoseOptions options)
    {
      _diagnostics.Clear();
      _diagnostics.AddRange(diagnostics);
      Reset(options);
    }

    public void Reset(DiagnoseOptions options)
    {
      // The tree is disabled while its children are rebuilt and enabled again after ReloadData, so
      // nothing is selected while the list is half built.
      _treeControl.Enabled = false;
      // Ends the refresh state started by BeginDiagnoseProgress.
      EndRefresh();
      _root.Children.Clear();

      foreach (var diagnostic in _diagnostics.Where(d => d.Matches(options)))
      {
        var item = new DiagnosticsTrayItem(diagnostic);
        item.SetIcon(_errorIcon, _warningIcon, _infoIcon);
        _root.Children.Add(item);
      }

      _treeControl.ReloadData();
      _treeControl.Enabled = true;
    }

    public override void UpdateStyle(RCE rce)
    {
      base.UpdateStyle(rce);

      // Each icon is replaced only if the active theme supplies one. Otherwise the previous icon
      // is kept, which is null before the first successful lookup.
      if (ThemeRegistry.ActiveTheme.TryGetIcon(DiagnosticSeverity.Error,
         out var errIcon, IconStyle.Highlighted, IconSize.Compact))
      {
        _errorIcon = errIcon;
      }

      if (ThemeRegistry.ActiveTheme.TryGetIcon(DiagnosticSeverity.Warning,
        out var warnIcon, IconStyle.Highlighted, IconSize.Compact))
      {
        _warningIcon = warnIcon;
      }

      if (ThemeRegistry.ActiveTheme.TryGetIcon(DiagnosticSeverity.Info,
        out var infoIcon, IconStyle.Highlighted, IconSize.Compact))
      {
        _infoIcon = infoIcon;
      }

      // Items already in the list get the new icons too, not just items created later.
      foreach (var item in _root.Children.OfType<DiagnosticsTrayItem>())
      {
        item.SetIcon(_errorIcon, _warningIcon, _infoIcon);
      }

      _treeControl.UpdateTheme();
    }

    public override void ClearView()
    {
      // Clears the stored set as well, so a later Reset with new options shows nothing until Set
      // is called.
      _diagnostics.Clear();
      _root.Children.Clear();
      _treeControl.ReloadData();
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown(e);

      if (e.Buttons.HasFlag(MouseButtons.Alternate))
      {
        // The pointer location is made relative to the container, because the tree's cell lookup
        // works in its own coordinates.
        var p = e.Location - m_container.Location;
        var item = _treeControl.GetCellAt(p)?.Item as DiagnosticsTrayItem;

        // A right-click on an item selects it, so Copy Message acts on that item. A click on empty
        // space keeps the current selection.
        if (item is not null)
          _treeControl.SelectedItem = item;

        _ctxMenu.Show();
      }
    }

    protected override void OnSizeChanged(EventArgs e)
    {
      base.OnSizeChanged(e);
      // Keeps the single column as wide as the tray, so messages use the full width.
      _itemsColumn.Width = Size.Width;
    }

    private void OnTreeSelectionChanged(object sender, EventArgs e)
    {
      // Raised only when the selected item is a diagnostic item.
      if (_treeControl.SelectedItem is DiagnosticsTrayItem diag)
      {
        SelectionChanged?.Invoke(this,
          new DiagnosticsTraySelectionChangedArgs(TrayType, diag));
      }
    }

    private void OnCopySelectedValue(object sender, EventArgs e)
    {
      var sb = new StringBuilder();

      // Each selected message goes on its own line, in the order of the selection collection.
      foreach (var val in _treeControl.SelectedItems.OfType<DiagnosticsTrayItem>())
      {
        sb.AppendLine(val.Diagnostic.Message);
      }

      Clipboard.Instance.Text = sb.ToString();
    }

    protected override void Dispose(bool disposing)
    {
      // Unhooks the menu handler on dispose.
      if (disposing)
        _copyMessageMenu.Click -= OnCopySelectedValue;

      base.Dispose(disposing);
    }
  }
}
