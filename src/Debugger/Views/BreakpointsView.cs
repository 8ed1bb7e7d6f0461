/*
 * Lists the debugger's breakpoints for one code item in a single image-and-text column and reports
 * which one the user picks. BreakpointItem wraps one DebugBreakpoint as the values [marker icon,
 * title], taking the active or disabled marker from the active theme. Each View call rebuilds the
 * rows and restores the earlier selection if that breakpoint is still present. Selection changes
 * go out through BreakpointSelectionChanged, with null when no breakpoint row is selected.
 */
using System;
using System.Linq;

using Eto.Forms;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution.Debugging;

using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Debugger.Views
{
  internal sealed class BreakpointItem : DebuggerViewItem
  {
    public DebugBreakpoint Breakpoint { get; }

    public Eto.Drawing.Icon ActiveMarker { get; private set; }

    public Eto.Drawing.Icon DisabledMarker { get; private set; }

    public BreakpointItem(DebugBreakpoint breakpoint)
    {
      Breakpoint = breakpoint;
      // Slot 0 holds no icon yet, because no marker has been loaded at this point; UpdateTheme
      // below fills it in.
      Values = new object[2] { Breakpoint.IsActive ? ActiveMarker : DisabledMarker, Breakpoint.Title };
      UpdateTheme();
    }

    public override void UpdateTheme()
    {
      var theme = ThemeRegistry.ActiveTheme;

      // If the theme has no such icon, the earlier marker is kept, which is null on the first
      // call.
      if (theme.TryGetIcon("editor.breakpoints.activeMarker", out var icon, IconStyle.Default, IconSize.Compact))
      {
        ActiveMarker = icon;
      }

      if (theme.TryGetIcon("editor.breakpoints.disabledMarker", out var iconDisabled, IconStyle.Default, IconSize.Compact))
      {
        DisabledMarker = iconDisabled;
      }

      Values[0] = Breakpoint.IsActive ? ActiveMarker : DisabledMarker;
    }
  }

  internal sealed class BreakpointsView : DebuggerItemView<BreakpointItem, TreeGridItem>
  {
    /// <summary>
    /// The cell reads its image from Values[0] and its text from Values[1], matching the array that
    /// BreakpointItem builds.
    /// </summary>
    private readonly GridColumn _breakpoints = new GridColumn()
    {
      DataCell = new ImageTextCell(0, 1)
      {
        TextAlignment = TextAlignment.Left,
        VerticalAlignment = VerticalAlignment.Center,
      },
      Editable = false,
    };

    public BreakpointsView()
    {
      Columns.Add(_breakpoints);
    }

    public event BreakpointsViewBreakpointSelectionChanged? BreakpointSelectionChanged;

    public DebugBreakpoint? SelectedBreakpoint
    {
      get
      {
        if (SelectedItem is BreakpointItem item)
        {
          return item.Breakpoint;
        }

        return null;
      }
    }

    public override void View(Code code, IDebugControls controls)
    {
      // The selected breakpoint is read before the rows are replaced, so it can be matched against
      // the new rows.
      var breakpoint = SelectedBreakpoint;
      bool hasSelection = breakpoint is not null;

      m_root.Children.Clear();

      BreakpointItem? bpItem = null;
      bool itemSelected = false;

      // Rows follow their position in the code: breakpoints at positions 40, 12 and 25 are listed
      // as 12, 25, 40.
      var breakpoints = controls.Breakpoints.WhereReferences(code)
                                            .OrderBy(bp => bp.Reference.Position);
      foreach (var bp in breakpoints)
      {
        var item = new BreakpointItem(bp);
        // The items are new objects on every call, so the match is made with Equals on the
        // breakpoint.
        if (hasSelection && bp.Equals(breakpoint))
        {
          bpItem = item;
          itemSelected = true;
        }

        m_root.Children.Add(item);
      }

      if (itemSelected)
      {
        SelectedItem = bpItem;
      }

      ReloadData();
    }

    public override void OnDebugStarted(Code code, IDebugControls controls) { }

    public override void OnDebugUpdated(Code code, IDebugControls controls) { }

    public override void OnDebugStopped(Code code, IDebugControls controls) { }

    /// <summary>
    /// Any selection that is not a breakpoint row, or no selection at all, is reported as null.
    /// </summary>
    protected override void OnSelectionChanged(EventArgs e)
    {
      base.OnSelectionChanged(e);
      if (SelectedItem is BreakpointItem item)
      {
        BreakpointSelectionChanged?.Invoke(item.Breakpoint);
      }
      else
      {
        BreakpointSelectionChanged?.Invoke(null);
      }
    }
  }
}
