/*
 * Shows a scrollable vertical list of item controls with keyboard selection and text filtering.
 * Items are the children of a stretched StackLayout, and ItemCollection exposes them as a typed
 * list. Setting Filter shows or hides each item. SelectedIndex, SelectNext and SelectPrevious all
 * go through UpdateSelectedIndex, which collects the visible, selectable positions and lets
 * IndexRoller choose one. It then flags the chosen item as Focused and scrolls it into view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;

namespace RhinoCodeEditor.Controls
{
  internal class ControlList<TListItem> : BaseScrollable
    where TListItem : ControlListItem
  {
    private readonly StackLayout _itemsContainer = new StackLayout
    {
      HorizontalContentAlignment = HorizontalAlignment.Stretch
    };

    /// <summary>
    /// -1 means nothing is selected; otherwise this is a position in Items that counts hidden items
    /// too, not a position among visible ones.
    /// </summary>
    private int _index = -1;
    private string _filter = string.Empty;

    public ItemCollection Items { get; }

    public TListItem SelectedItem => _index > -1 ? Items[_index] : null;

    public bool HideDisabledItems { get; set; }

    public bool ResetFilterOnOpen { get; set; } = true;

    public int SelectedIndex
    {
      get => _index;
      set => UpdateSelectedIndex(value);
    }

    /// <summary>
    /// Counts every child, including items hidden by the filter.
    /// </summary>
    public int Count => _itemsContainer.Items.Count;

    public string Filter
    {
      get => _filter;
      set
      {
        // A null filter is treated as empty. Every item is re-checked; it stays visible only if it
        // passes and, when HideDisabledItems is set, is also enabled.
        _filter = value ?? string.Empty;
        foreach (var item in Items)
        {
          var itemPasses = item.Passes(_filter);
          item.Visible = (!HideDisabledItems || item.Enabled) && itemPasses;
        }
      }
    }

    public ControlList()
    {
      Items = new ItemCollection(_itemsContainer);
      Content = _itemsContainer;
    }

    /// <summary>
    /// Moves forward with wrap-around. With eligible positions [1,4] and _index 4, the roller gets
    /// 5, finds no stop at or above it, and wraps to 1; from -1 it gets 0 and lands on 1.
    /// </summary>
    public void SelectNext() => UpdateSelectedIndex(_index + 1, 1);

    /// <summary>
    /// Moves backward with wrap-around. With eligible positions [1,4] and _index 1, the roller gets
    /// 0, finds no stop at or below it, and wraps to 4; from -1 it gets -2 and also lands on 4.
    /// </summary>
    public void SelectPrevious() => UpdateSelectedIndex(_index - 1, -1);

    protected override void OnShown(EventArgs e)
    {
      base.OnShown(e);

      // Clears the filter before the selection, so the selection is picked from the full,
      // unfiltered set of items.
      if (ResetFilterOnOpen)
      {
        Filter = string.Empty;
        SelectedIndex = -1;
      }
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
      switch (e.Key)
      {
        case Keys.Down:
          // The key is marked handled, so Up and Down move the selection and are not passed to the
          // base scrollable.
          e.Handled = true;
          SelectNext();
          break;

        case Keys.Up:
          e.Handled = true;
          SelectPrevious();
          break;

        default:
          base.OnKeyDown(e);
          break;
      }
    }

    /// <summary>
    /// Adapts the StackLayout's children as an IList; each read casts the child control to
    /// TListItem, so every child must be one.
    /// </summary>
    public sealed class ItemCollection : IList<TListItem>
    {
      private readonly StackLayout _control;

      public ItemCollection(StackLayout control)
      {
        _control = control;
      }

      public void AddRange(IEnumerable<TListItem> items)
      {
        foreach (var item in items)
        {
          _control.Items.Add(item);
        }
      }

      public TListItem this[int index]
      {
        get => (TListItem)_control.Items[index].Control;
        // The setter inserts rather than replaces, so Count grows by one and the item already at
        // that index moves down.
        set => Insert(index, value);
      }

      public int IndexOf(TListItem item)
      {
        var i = 0;

        // Compares controls by reference and returns the first match.
        foreach (var ci in _control.Items)
        {
          if (ci.Control == item)
          {
            return i;
          }

          i++;
        }

        return -1;
      }

      public void Insert(int index, TListItem item) => _control.Items.Insert(index, item);

      public void RemoveAt(int index) => _control.Items.RemoveAt(index);

      public int Count => _control.Items.Count;

      /// <summary>
      /// Never assigned, so it is always false.
      /// </summary>
      public bool IsReadOnly { get; }

      public bool Contains(TListItem item) => IndexOf(item) >= 0;

      public void Add(TListItem item) => _control.Items.Add(item);

      public bool Remove(TListItem item)
      {
        var index = IndexOf(item);
        if (index < 0)
        {
          return false;
        }

        _control.Items.RemoveAt(index);
        return true;
      }

      public void Clear() => _control.Items.Clear();

      public void CopyTo(TListItem[] array, int arrayIndex) => this.ToList().CopyTo(array, arrayIndex);

      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

      public IEnumerator<TListItem> GetEnumerator()
      {
        foreach (var item in _control.Items)
        {
          yield return (TListItem)item.Control;
        }
      }
    }

    /// <summary>
    /// Moves Position to one of the candidate indices in Stops. UpdateSelectedIndex passes these in
    /// ascending order, so First and Last are the lowest and highest stops.
    /// </summary>
    private sealed class IndexRoller
    {
      public bool Reverse { get; set; }

      public int Position { get; private set; }

      public List<int> Stops { get; }

      public bool RotateStops { get; set; } = true;

      public IndexRoller(int position, List<int> stops)
      {
        if (stops == null)
        {
          throw new ArgumentNullException(nameof(stops));
        }

        if (stops.Count == 0)
        {
          throw new Exception("At least one stop must be specified");
        }

        Position = position;
        Stops = stops;
      }

      public int First() => Stops.First();

      public int Last() => Stops.Last();

      public int Step()
      {
        // The constructor rejects an empty list, so this branch runs only if Stops is emptied
        // after construction.
        if (!Stops.Any())
        {
          Position = -1;
        }
        else
        {
          // Determined around-the-corner stops
          var before = RotateStops ? Last() : First();
          var after = RotateStops ? First() : Last();

          // Determine in and out stops
          var stopAtOrBefore = Stops.Where(s => s <= Position).DefaultIfEmpty(before).Max();
          var stopAtOrAfter = Stops.Where(s => s >= Position).DefaultIfEmpty(after).Min();

          Position = Reverse ? stopAtOrBefore : stopAtOrAfter;
        }

        return Position;
      }
    }

    /// <summary>
    /// A direct assignment uses rollDirection 0, so there is no wrapping and the index snaps
    /// forward to the next eligible item. With eligible positions [1,4], SelectedIndex = 2 gives 4,
    /// and SelectedIndex = 9 clamps to 4.
    /// </summary>
    private void UpdateSelectedIndex(int newIndex, int rollDirection = 0)
    {
      var i = 0;
      var visibleIndices = new List<int>();

      foreach (var item in Items)
      {
        if (item.Visible && item.Selectable)
        {
          visibleIndices.Add(i);
        }
        i++;
      }

      // A negative explicit index, or no eligible entry, clears the selection.
      if ((newIndex >= 0 || rollDirection != 0) && visibleIndices.Any())
      {
        var roller = new IndexRoller(newIndex, visibleIndices)
        {
          RotateStops = (rollDirection != 0),
          Reverse = rollDirection < 0,
        };

        _index = roller.Step();
      }
      else
      {
        _index = -1;
      }

      // Runs on every index change, including a cleared one, so the highlight and scroll offset
      // always match _index.
      UpdateItemsSelection();
      UpdateScrollPosition();
    }

    private void UpdateItemsSelection()
    {
      // Suspends layout so that toggling every item's Focused flag causes a single relayout.
      _itemsContainer.SuspendLayout();

      var i = 0;
      foreach (var item in Items)
      {
        // Focused acts as the selection marker: exactly one item has it when _index >= 0, and none
        // when _index is -1.
        item.Focused = (i == _index);
        i++;
      }

      _itemsContainer.ResumeLayout();
    }

    private void UpdateScrollPosition()
    {
      if (SelectedItem is Control item)
      {
        var itemBounds = item.Bounds;
        var itemTop = itemBounds.Top;
        var itemBottom = itemBounds.Bottom;

        var fullBounds = Bounds;
        var visibleBounds = VisibleRect;
        var visTop = visibleBounds.Top;
        var visBottom = visibleBounds.Bottom;

        // Item is completely visible
        if (visTop < itemTop && itemBottom < visBottom)
        {
          return;
        }

        // Item is cut-off from the top of the visible area
        if (itemTop < visTop)
        {
          // Scrolls up by the hidden amount, clamped to the top of the control. For example,
          // scroll Y 100, visTop 100 and itemTop 80 give 80.
          var scrollUp = ScrollPosition.Y - Math.Abs(visTop - itemTop);
          var newScrollUp = scrollUp <= fullBounds.Top
            ? fullBounds.Top
            : scrollUp;

          ScrollPosition = new Point(0, newScrollUp);
        }

        // Item is cut-off from the bottom of the visible area
        else if (visBottom < itemBottom)
        {
          // Scrolls down by the overflow with no upper clamp; both scroll branches reset X to 0.
          var scrollDown = ScrollPosition.Y + Math.Abs(itemBottom - visBottom);
          ScrollPosition = new Point(0, scrollDown);
        }
      }
    }
  }
}
