/*
 * A tab strip whose tabs carry theme icons and an optional group name. Every tab passed to AddTab
 * is kept in order, but grouped tabs join the visible items only while ToggleTabGroup has switched
 * their group on, rebuilding the visible list from that record. Compact hides or shows the whole
 * strip.
 */
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Themes;
using Rhino.UI.Internal.TabPanels.Controls;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RhinoCodeEditor.Controls {
  internal class TabTray : BaseTabControl, IThemeable {
    #region Nested Types

    /// <summary>
    /// Tab item.
    /// </summary>
    protected class Tab : BaseTabControlItem, IThemeable {
      #region Members

      private readonly string _iconId;

      #endregion

      #region Properties

      public string Group { get; set; } = string.Empty;
      public bool HasGroup => !string.IsNullOrEmpty(Group);

      protected Icon m_icon;
      protected Icon m_highlightedIcon;

      protected bool m_isHighlighted;
      public virtual bool Highlighted {
        get => m_isHighlighted;
        set {
          m_isHighlighted = value;
          Image = m_isHighlighted ? m_highlightedIcon : m_icon;
        }
      }

      #endregion

      #region Constructors

      public Tab(string text, string iconId) {
        _iconId = iconId;
        Text = text;

        ToolTip = null;
      }

      #endregion

      #region Methods

      #region IThemeable

      public virtual void UpdateTheme() {
        var theme = ThemeRegistry.ActiveTheme;

        var compactSize = theme.GetIconSize(IconSize.Compact);
        var size = GetRenderSize();
        // Tabs at or below the theme's compact width use the default icon size; larger tabs
        // request icons rendered at their exact image size.
        if (size.Width <= compactSize.Width) {
          if (theme.TryGetIcon(_iconId, out var icon))
            m_icon = icon;

          if (theme.TryGetIcon(_iconId, out icon, IconStyle.Highlighted))
            m_highlightedIcon = icon;
        }
        else {

          if (theme.TryGetIcon(_iconId, size, out var icon))
            m_icon = icon;

          if (theme.TryGetIcon(_iconId, size, out icon, IconStyle.Highlighted))
            m_highlightedIcon = icon;
        }

        Image = m_icon;
      }

      protected Size GetRenderSize() => ImageSize;

      #endregion

      #endregion
    }

    #endregion

    #region Members

    /// <summary>
    /// Every tab given to AddTab, including hidden grouped ones; the visible items are rebuilt from
    /// this list.
    /// </summary>
    private readonly List<Tab> _tabs = [];
    /// <summary>
    /// Group name to on or off; a group with no entry counts as off.
    /// </summary>
    private readonly Dictionary<string, bool> _groupStates = [];

    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets a value whether this tab is collapsed.
    /// </summary>
    public bool Compact {
      get => !Visible;

      set {
        // Compact is the inverse of Visible, so equal values mean the requested state already
        // holds.
        if (Visible != value)
          return;

        Visible = !value;
        CompactChanged?.Invoke(this, new EventArgs());
      }
    }

    #endregion

    #region Events

    public event EventHandler CompactChanged;

    #endregion

    #region Constructors

    public TabTray() : this(false, false) {
    }

    protected TabTray(bool closable, bool movable) : base(true, false, closable, movable) {
      SelectedItemIndex = 0;
    }

    #endregion

    protected virtual void AddTab(Tab tab) {
      _tabs.Add(tab);

      if (!tab.HasGroup)
        base.Add(tab);
    }

    public void ToggleTabGroup(string group, bool state) {
      // No-op when the group already has the requested state; a first call always rebuilds because
      // the group has no entry yet.
      if (_groupStates.TryGetValue(group, out var current) && state == current)
        return;

      _groupStates[group] = state;

      var selected = SelectedItem;
      Clear();

      foreach (var tab in _tabs) {
        if (tab.HasGroup) {
          // Example: tabs A (no group), B and C (group "debug"); turning debug on shows A, B, C,
          // turning it off shows A. Add, not AddTab, is used so _tabs is not appended again.
          if (tab.Group == group) {
            if (state)
              Add(tab);
          }

          else if (_groupStates.TryGetValue(tab.Group, out var other) && other)
            Add(tab);
        }
        else
          Add(tab);
      }

      SelectedItem = selected;
      Invalidate();
    }

    public virtual void HighlightTab(int index, bool highlight) {
      // Indexes outside the items, or items that are not Tab, are ignored.
      if (Items.ElementAtOrDefault(index) is Tab tab)
        tab.Highlighted = highlight;

      Invalidate();
    }

    #region IThemeable

    public virtual void UpdateTheme() {
      foreach (var tab in Items.OfType<Tab>())
        tab.UpdateTheme();

      // Also reaches grouped tabs that are currently hidden, so they have current icons when
      // shown.
      foreach (var tab in _tabs)
        tab.UpdateTheme();
    }

    #endregion
  }
}
