/*
 * Stacks collapsible panels, one per TableLayout row; an expanded row scales to share the spare
 * height, while a collapsed row keeps only its natural size. Items never change their own state:
 * they raise Changed, and OnItemChanged either toggles collapse or toggles focus mode.
 * TrayFocusState snapshots every item's collapsed flag, then expands one item and collapses the
 * rest. It restores the snapshot when that same item is toggled again, and any plain collapse
 * toggle discards the snapshot.
 */
using System.Collections.Generic;
using System.Linq;
using Eto.Forms;

namespace RhinoCodeEditor.Controls
{
  internal class ControlStack : BasePanel
  {
    public class TrayFocusState
    {
      private readonly ControlStack _stack;
      private readonly ControlStackItem _focusedItem;
      private readonly IEnumerable<bool> _preFocusCollapseState;

      public TrayFocusState(ControlStack stack, ControlStackItem item)
      {
        _stack = stack;
        _focusedItem = item;

        // The snapshot is taken before FocusTray changes anything, so it holds the layout as it
        // was before focusing.
        _preFocusCollapseState = _stack.Items
          .Select(t => t.Collapsed)
          .ToList();

        FocusTray();
      }

      private void FocusTray()
      {
        // Expands the focused item first, so CollapseItem's guard against leaving no expanded row
        // does not block collapsing the others.
        _stack.ExpandItem(_focusedItem);
        _focusedItem.Focused = true;

        var exceptFocused = _stack.Items.Where(i => i != _focusedItem);
        foreach (var item in exceptFocused)
        {
          _stack.CollapseItem(item);
          item.Focused = false;
        }
      }

      public bool Restore(ControlStackItem item)
      {
        if (item == _focusedItem)
        {
          // Zip pairs items with the snapshot by position, so this relies on the same items in the
          // same order as when the snapshot was taken; any extra items are left unchanged.
          var restoreState = _stack.Items.Zip(
            _preFocusCollapseState, (stackItem, collapsed) => new { stackItem, collapsed });

          // Sorting on the flag puts expanded items (false) first, so at least one row is already
          // expanded before any collapse reaches the guard.
          foreach (var pair in restoreState.OrderBy(p => p.collapsed))
          {
            if (pair.collapsed)
            {
              _stack.CollapseItem(pair.stackItem);
            }
            else
            {
              _stack.ExpandItem(pair.stackItem);
            }

            pair.stackItem.Focused = false;
          }

          return true;
        }
        else
        {
          // When a different item asks for focus, the current focused item is re-expanded and
          // false is returned. ToggleFocusItem then builds a new snapshot from this focused
          // layout.
          _stack.ExpandItem(_focusedItem);
        }

        return false;
      }
    }

    private readonly TableLayout _stack = new TableLayout();
    private TrayFocusState _focusState;

    public ControlStack() => Content = _stack;

    public IEnumerable<ControlStackItem> Items =>
      _stack.Rows.Select(r => r.Cells[0].Control as ControlStackItem);

    public void AddItem(ControlStackItem item)
    {
      item.Changed += OnItemChanged;

      _stack.Rows.Add(new TableRow
      {
        Cells = { item },
        ScaleHeight = !item.Collapsed,
      });
    }

    public bool RemoveItem(ControlStackItem item)
    {
      var row = _stack.Rows.FirstOrDefault(r => r.Cells.Count > 0 && r.Cells[0].Control == item);
      if (row != null && _stack.Rows.Remove(row))
      {
        item.Changed -= OnItemChanged;
        return true;
      }

      return false;
    }

    public override void UpdateTheme()
    {
      base.UpdateTheme();

      foreach (var item in Items)
      {
        item.UpdateTheme();
      }
    }

    private bool ExpandItem(ControlStackItem item)
    {
      for (var i = 0; i < _stack.Rows.Count; ++i)
      {
        if (_stack.Rows[i].Cells[0].Control is ControlStackItem myCtrl &&
            myCtrl == item)
        {
          _stack.SetRowScale(i);
          item.Collapsed = false;

          return true;
        }
      }

      return false;
    }

    private bool CollapseItem(ControlStackItem item)
    {
      // No point in rendering a stack with no items visible, avoid that.
      var expandedItems = 0;
      // Counts scaled rows across the whole stack, so whenever only one row is expanded, every
      // collapse request returns false and leaves Collapsed unchanged.
      for (var i = 0; i < _stack.Rows.Count; ++i)
        expandedItems += _stack.GetRowScale(i) ? 1 : 0;

      if (expandedItems == 1)
        return false;

      for (var i = 0; i < _stack.Rows.Count; ++i)
      {
        if (_stack.Rows[i].Cells[0].Control is ControlStackItem myCtrl &&
            myCtrl == item)
        {
          _stack.SetRowScale(i, false);
          item.Collapsed = true;

          return true;
        }
      }

      return false;
    }

    private void ToggleFocusItem(ControlStackItem item)
    {
      // Restore returns true only when the focused item is toggled again, which ends focus mode.
      // Otherwise a new focus state is built for the item.
      if (_focusState is null || !_focusState.Restore(item))
      {
        _focusState = new TrayFocusState(this, item);
      }
      else
      {
        _focusState = null;
      }
    }

    private void OnItemChanged(ControlStackItem item, ControlStackItemChange change)
    {
      switch (change)
      {
        case ControlStackItemChange.ToggleCollapse:
          _ = item.Collapsed ? ExpandItem(item) : CollapseItem(item);
          // A manual collapse change invalidates the snapshot, so a later focus toggle starts
          // fresh instead of restoring stale flags.
          _focusState = null;
          break;

        case ControlStackItemChange.ToggleFocus:
          ToggleFocusItem(item);
          break;
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Detaches handlers before the table is disposed, while Items can still reach the rows.
        foreach (var item in Items)
        {
          item.Changed -= OnItemChanged;
        }

        _stack.Dispose();
      }

      base.Dispose(disposing);
    }
  }
}
