/*
 * Splits a tab-tray panel from another control. The tray's side keeps a fixed size, and
 * ToggleTarget collapses that side to the tray bar or expands it again. The splitter becomes ready
 * on the tray bar's first size change, which sets position 0 and raises Ready. While collapsed,
 * any position change raises Expanded. When a drag ends below twice the tray bar's size, Reduced
 * is raised. Toggling does nothing before ready.
 */
using Eto.Forms;
using RhinoCodeEditor.Controls;
using System;
using Orientation = Eto.Forms.Orientation;

namespace RhinoCodeEditor.Editor.Panels.Splitters
{
  internal abstract class PanelSplitter<TTabTray> : BaseSplitter where TTabTray : TabTray
  {
    public event PanelSplitterHandler Ready;
    public event PanelSplitterHandler Expanded;
    public event PanelSplitterHandler Reduced;

    public PanelSplitterTabTray TabTray { get; }
    public int MinTargetSize { get; }

    /// <summary>
    /// Set on the first tray-bar size change or compact change. Until then ToggleTarget is ignored.
    /// </summary>
    private bool _isReadyAndRecording;

    private bool _splitterEnabled = true;

    /// <summary>
    /// Null until the first toggle. After that it is true when expanded and false when collapsed.
    /// </summary>
    private bool? _expandState;
    /// <summary>
    /// The splitter position to restore on expand. It is saved when the panel collapses.
    /// </summary>
    private double? _lastSplitterPosition;

    private readonly BasePanelSplitterTabTray<TTabTray> _tabTray;


    public bool CanSplit
    {
      get => _splitterEnabled;
      set
      {
        _splitterEnabled = value;
        // Disabling splitting also disables the tray, and OnPositionChanging cancels any drag.
        _tabTray.Enabled = value;
      }
    }

    public PanelSplitter(PanelSplitterTabTray tabTrayPanel, 
      BasePanelSplitterTabTray<TTabTray> tabTray, Control other, int minSize, int otherMinSize)
    {
      TabTray = tabTrayPanel;

      SplitterWidth = Theme.SplitterGrabBarWidth;
      MinTargetSize = minSize;

      RelativePosition = 0;

      _tabTray = tabTray;

      switch (tabTrayPanel)
      {
        case PanelSplitterTabTray.Panel1:
          Panel1 = tabTray;
          Panel2 = other;

          // The tray's panel is fixed, so resizing the splitter gives the extra space to the other
          // control.
          FixedPanel = SplitterFixedPanel.Panel1;

          Panel1MinimumSize = minSize;
          Panel2MinimumSize = otherMinSize;
          break;

        case PanelSplitterTabTray.Panel2:
          Panel1 = other;
          Panel2 = tabTray;

          FixedPanel = SplitterFixedPanel.Panel2;

          Panel1MinimumSize = otherMinSize;
          Panel2MinimumSize = minSize;
          break;
      }

      // The first size change of the tray bar marks the splitter ready.
      tabTray.TrayBar.CompactChanged += OnPanelCompactChanged;
      tabTray.TrayBar.SizeChanged += OnPanelSizeChanged;
    }

    public virtual void ToggleTarget(bool expand)
    {
      if (!_isReadyAndRecording) return;
      // Asking for the state already in place does nothing.
      if (_expandState.HasValue && expand == _expandState.Value) return;

      // Unhooked so that the moves made here do not raise Expanded.
      PositionChanged -= OnSplitterMoving;
      var minSize = SetTabTrayMinSize();

      if (expand)
      {
        // If there is no saved position, such as when expanding before any collapse, MinTargetSize
        // is used.
        _lastSplitterPosition ??= MinTargetSize;

        // A saved position is restored only if it is more than twice the tray size. For example,
        // with a tray size of 30, a saved 50 fails because 50 is not above 60, so MinTargetSize is
        // used instead.
        if (_isReadyAndRecording && _lastSplitterPosition.HasValue &&
            _lastSplitterPosition.Value > minSize * 2)
        {
          RelativePosition = _lastSplitterPosition.Value;
        }
        else
        {
          RelativePosition = MinTargetSize;
        }

        SetTabTrayMinSize();
        _expandState = true;
      }
      else
      {
        _expandState = false;

        if (_isReadyAndRecording)
        {
          // The first collapse, when no position is saved yet, stores MinTargetSize rather than
          // the current position.
          _lastSplitterPosition = _lastSplitterPosition.HasValue ? RelativePosition : MinTargetSize;
        }

        SetTabTrayMinSize();
        // Collapsing shrinks the tray side to the tray bar's size, or to 0 when the bar is
        // compact.
        RelativePosition = minSize;

        // Hooked only while collapsed, so a user drag raises Expanded.
        PositionChanged += OnSplitterMoving;
      }
    }

    public virtual void RemoveTargets()
    {
      PositionChanged -= OnSplitterMoving;
      Panel1 = null;
      Panel2 = null;
    }

    protected override void OnPositionChanging(SplitterPositionChangingEventArgs e)
    {
      e.Cancel = !CanSplit;
      base.OnPositionChanging(e);
    }

    protected override void OnPositionChangeCompleted(EventArgs e)
    {
      base.OnPositionChangeCompleted(e);

      var traySize = GetTabTrayMinSize();
      // Ending a drag with less than twice the tray size showing counts as a collapse request.
      if (RelativePosition < traySize * 2) Reduced?.Invoke();
    }

    private void OnSplitterMoving(object sender, EventArgs e)
    {
      Expanded?.Invoke();
    }

    private void OnPanelCompactChanged(object sender, EventArgs e)
    {
      _isReadyAndRecording = true;
      var size = SetTabTrayMinSize();

      if (_expandState.HasValue && !_expandState.Value)
      {
        PositionChanged -= OnSplitterMoving;
        RelativePosition = size;
        PositionChanged += OnSplitterMoving;
      }
    }

    private void OnPanelSizeChanged(object sender, EventArgs e)
    {
      ((Control)sender).SizeChanged -= OnPanelSizeChanged;
      TriggerReady();
    }

    private void TriggerReady()
    {
      _isReadyAndRecording = true;
      SetTabTrayMinSize();

      RelativePosition = 0;
      Ready?.Invoke();
    }

    private int GetTabTrayMinSize()
    {
      // A compact tray bar takes no space.
      if (_tabTray.TrayBar.Compact) return 0;
      // A vertical splitter stacks its panels, so the bar's height is used. A horizontal one uses
      // its width.
      return Orientation == Orientation.Vertical ? _tabTray.TrayBar.Height : _tabTray.TrayBar.Width;
    }

    /// <summary>
    /// Sets the minimum size of the tray's panel to the bar size and returns that size.
    /// </summary>
    private int SetTabTrayMinSize()
    {
      var size = GetTabTrayMinSize();

      switch (TabTray)
      {
        case PanelSplitterTabTray.Panel1:
          Panel1MinimumSize = size;
          break;

        case PanelSplitterTabTray.Panel2:
          Panel2MinimumSize = size;
          break;
      }

      return size;
    }
  }
}
