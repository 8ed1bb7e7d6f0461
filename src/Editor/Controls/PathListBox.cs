/*
 * Provides an editable, ordered list of folder paths in a headered panel with add, remove, move
 * and reveal buttons. m_paths holds the paths. After every change the list box is rebuilt from it
 * in the same order, so a list-box index is also an index into m_paths. Derived classes may
 * override the button handlers or the selection hook, and callers load and read the list with
 * SetSearchPaths and GetSearchPaths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Themes;
using static Rhino.UI.Localization;

namespace RhinoCodeEditor.Editor.Controls
{
  internal sealed class PathListItem : IListItem
  {
    /// <summary>
    /// Displays the URI as a file-system path and ignores edits coming from the list box. The full
    /// URI string serves as the key.
    /// </summary>
    public string Text
    {
      get => Path.ToPath();
      set { }
    }

    public string Key => Path.ToString();
    public Uri Path { get; }

    public PathListItem(Uri path)
    {
      Path = path;
    }
  }

  internal abstract class PathListBox : HeaderedPanel, IStyledControl
  {
    #region Fields

    protected readonly List<Uri> m_paths = new List<Uri>();
    protected readonly ListBox m_itemsBox = new ListBox();
    private readonly IconButton _addItemButton;
    private readonly IconButton _removeItemButton;
    private readonly IconButton _moveItemUp;
    private readonly IconButton _moveItemDown;
    private readonly IconButton _openItem;
    #endregion

    public StyleScope StyleScope { get; } = StyleScope.Theme;

    public PathListBox(string headerText)
    {
      m_header.Height = Theme.HeaderHeight;
      m_header.TopBorderThickness = 1;
      m_header.BottomBorderThickness = 1;
      m_header.LeftBorderThickness = 1;
      m_header.RightBorderThickness = 1;

      _addItemButton = new IconButton("editor.controls.addItem")
      {
        ToolTip = LocalizeString("Add New Path", 706),
      };

      _removeItemButton = new IconButton("editor.controls.removeItem")
      {
        ToolTip = LocalizeString("Remove Path", 707)
      };

      _moveItemUp = new IconButton("editor.controls.moveItemUp")
      {
        ToolTip = LocalizeString("Move Selected Path Up (searched earlier)",
          708),
      };

      _moveItemDown = new IconButton("editor.controls.moveItemDown")
      {
        ToolTip = LocalizeString("Move Selected Path Down (searched later)",
          709),
      };

      _openItem = new IconButton("editor.controls.openItem")
      {
        ToolTip = LocalizeString("Reveal Path in File Explorer", 711),
      };

      _addItemButton.Click += OnItemAdded;
      _removeItemButton.Click += OnItemRemoved;
      _moveItemUp.Click += OnItemMovedUp;
      _moveItemDown.Click += OnItemMovedDown;
      _openItem.Click += OnItemOpen;
      // The buttons appear in the right tray in the order they are added here.
      m_header.RightTray.AddToTray(_addItemButton, false);
      m_header.RightTray.AddToTray(_removeItemButton, false);
      m_header.RightTray.AddToTray(_moveItemUp, false);
      m_header.RightTray.AddToTray(_moveItemDown, false);
      m_header.RightTray.AddToTray(_openItem, false);
      Title = headerText;
      m_container.Content = m_itemsBox;
      m_itemsBox.SelectedIndexChanged += OnSelectedItemChanged;
      Width = 250;
    }

    public virtual void UpdateStyle(RCE rce)
    {
      UpdateTheme();
      Theme t = ThemeRegistry.ActiveTheme;
      m_headerLabel.TextColor = t.ActiveTextColor;
      _addItemButton.UpdateStyle(rce);
      _removeItemButton.UpdateStyle(rce);
      _moveItemUp.UpdateStyle(rce);
      _moveItemDown.UpdateStyle(rce);
      _openItem.UpdateStyle(rce);
    }

    /// <summary>
    /// Returns the live list rather than a copy, so later edits in the panel show through a result
    /// obtained earlier.
    /// </summary>
    public IEnumerable<Uri> GetSearchPaths() => m_paths;

    public void SetSearchPaths(IEnumerable<Uri> paths)
    {
      m_paths.Clear();

      foreach (Uri path in paths)
        m_paths.Add(path);

      Refresh();
    }

    /// <summary>
    /// Rebuilds the items, then selects selectIndex if it is a valid position. Otherwise the
    /// first-item selection made by Refresh() stays.
    /// </summary>
    protected void Refresh(int selectIndex)
    {
      Refresh();

      if (selectIndex >= 0 && selectIndex < m_paths.Count)
        m_itemsBox.SelectedIndex = selectIndex;
    }

    protected void Refresh()
    {
      m_itemsBox.Items.Clear();
      m_itemsBox.Items.AddRange(from p in m_paths select new PathListItem(p));
      m_itemsBox.SelectedIndex = 0;
    }

    protected virtual void OnSelectedItemChanged(object sender, EventArgs e) { }

    protected virtual void OnItemAdded(object sender, EventArgs e)
    {
      // Does nothing if there is no local storage site or the chosen path is already listed. A new
      // path is appended and selected.
      if (RhinoCode.StorageSites.LocalSite<Control>() is { } site)
      {
        using IStorageSiteContext c = site.Open<Control>(this,
          ThemeRegistry.StorageSiteTheme);

        if (c.GetPath(LocalizeString("Select Module Search Path", 375))
          is { } path && !m_paths.Contains(path))
        {
          m_paths.Add(path);
          Refresh(m_paths.IndexOf(path));
        }
      }
    }

    protected virtual void OnItemRemoved(object sender, EventArgs e)
    {
      int index = m_itemsBox.SelectedIndex;

      if (index > -1)
      {
        // The previous item is selected next. Removing index 1 from [a, b, c] leaves [a, c] with a
        // selected. Removing index 0 gives -1, so the selection stays on the new first item.
        m_paths.RemoveAt(index);
        Refresh(index - 1);
      }
    }

    protected virtual void OnItemMovedUp(object sender, EventArgs e)
    {
      int index = m_itemsBox.SelectedIndex;

      if (index > -1)
      {
        // Moving up swaps the item with the one before it: index 2 in [a, b, c] gives [a, c, b]
        // with index 1 selected. The top item does not move.
        int newIndex = index - 1;

        if (newIndex < 0) return;

        Uri path = m_paths.ElementAt(index);
        m_paths.RemoveAt(index);
        m_paths.Insert(newIndex, path);
        Refresh(newIndex);
      }
    }

    protected virtual void OnItemMovedDown(object sender, EventArgs e)
    {
      int index = m_itemsBox.SelectedIndex;

      if (index > -1)
      {
        int newIndex = index + 1;

        // After removal the list is one shorter, so inserting at index + 1 places the item just
        // past its old neighbour: moving a in [a, b, c] gives [b, a, c].
        if (newIndex >= m_paths.Count) return;

        Uri path = m_paths.ElementAt(index);
        m_paths.RemoveAt(index);
        m_paths.Insert(newIndex, path);
        Refresh(newIndex);
      }
    }

    protected virtual void OnItemOpen(object sender, EventArgs e)
    {
      int index = m_itemsBox.SelectedIndex;
      // Reveals the selected path through the editor's file browser helper.
      if (index > -1) RCE.OpenFileBrowser(m_paths.ElementAt(index));
    }
  }
}
