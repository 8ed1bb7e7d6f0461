/*
 * Builds and paints a one-column tree of debug contexts, threads and stack frames for one piece of
 * code, and reports which thread and frame the user picks. On every debug update the root is
 * cleared and rebuilt from the latest run's results. Contexts are reversed after sorting and
 * filtered to those that concern the code, then turned into rows whose shape depends on how many
 * threads each context has. Selecting a row raises StackFrameSelectionChanged with a thread and
 * frame, and clicking the lock on a paused context row raises ContextLockToggled. Every row is an
 * ItemDrawable that uses one static set of icons and colors, filled by UpdateTheme; until it runs,
 * the icons are null and the icon size is zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.UI;
using RhinoCodeEditor.Controls;

namespace RhinoCodeEditor.Debugger.Views
{
  /// <summary>
  /// Rows are DebuggerViewItem nodes under m_root; the single column shows no plain text, because
  /// ItemCell draws each row itself.
  /// </summary>
  sealed class CallStackView : DebuggerItemView<DebuggerViewItem, TreeGridItem>
  {
    /// <summary>
    /// Raised with the thread and frame to show whenever the selection changes; on deselection both
    /// arguments are the Empty values.
    /// </summary>
    public event CallStackViewStackFrameSelectionChanged StackFrameSelectionChanged;
    /// <summary>
    /// Raised with the context id when a row's lock icon is clicked; the view does not flip the
    /// lock state itself, so the handler must call RefreshLocks to show the result.
    /// </summary>
    public event CallStackViewContextLockToggled ContextLockToggled;

    /// <summary>
    /// Fills the remaining width and cannot be resized or edited, since all content is painted by
    /// ItemCell.
    /// </summary>
    private readonly GridColumn _callStackColumn = new GridColumn()
    {
      AutoSize = false,
      Resizable = false,
      Editable = false,
      Expand = true
    };

    public CallStackView()
    {
      // Passing ToggleContextLock lets a click on any row's lock icon surface as the
      // ContextLockToggled event.
      _callStackColumn.DataCell = new ItemCell(ToggleContextLock);
      Columns.Add(_callStackColumn);
    }

    /// <summary>
    /// Only top-level context items carry lock flags; thread and frame rows are not touched. Each
    /// row's drawable is bound two-way to these flags.
    /// </summary>
    public void RefreshLocksVisibility(bool showLocks)
    {
      foreach (DebugContextItem contextItem in m_root.Children.OfType<DebugContextItem>())
      {
        contextItem.IsShowingContextLock = showLocks;
      }
    }

    /// <summary>
    /// Contains runs once per context over lockedContexts, so pass a materialized collection; a
    /// lazy sequence would be enumerated again for every context.
    /// </summary>
    public void RefreshLocks(IEnumerable<ContextIdentity> lockedContexts, bool showLocks)
    {
      foreach (DebugContextItem contextItem in m_root.Children.OfType<DebugContextItem>())
      {
        contextItem.IsShowingContextLock = showLocks;
        contextItem.IsLockedContext = lockedContexts.Contains(contextItem.Context);
      }
    }

    /// <summary>
    /// Viewing simply rebuilds the tree from the current results, the same as an update.
    /// </summary>
    public override void View(Rhino.Runtime.Code.Code code, IDebugControls controls)
    {
      OnDebugUpdated(code, controls);
    }

    /// <summary>
    /// Starting only empties the tree; rows appear with the first update.
    /// </summary>
    public override void OnDebugStarted(Rhino.Runtime.Code.Code code, IDebugControls controls)
    {
      Clear();
    }

    /// <summary>
    /// Clearing first means contexts from an earlier rebuild never linger. ReloadData is called on
    /// both exit paths so the grid picks up the changed tree.
    /// </summary>
    public override void OnDebugUpdated(Rhino.Runtime.Code.Code code, IDebugControls controls)
    {
      m_root.Children.Clear();

      IDebugData results = controls.Results;
      // A run count of zero or less means there are no results, so the tree stays empty.
      int runCount = results.GetRunCount();
      if (runCount <= 0)
      {
        ReloadData();
        return;
      }

      // Only the latest run is shown. Contexts are sorted by their own ordering and reversed, so
      // the highest comes first; contexts A < B < C are listed as C, B, A.
      var allContexts = results.GetContexts(runCount).OrderBy(c => c).Reverse().ToArray();
      // Threads are fetched again per context so that CreateItem gets them as an array and can
      // branch on the count.
      foreach (ContextIdentity context in GetCodeContexts(results, runCount, allContexts, code))
      {
        DebugContextItem contextItem = CreateItem(controls.State, results, context, results.GetThreads(runCount, context).ToArray());
        m_root.Children.Add(contextItem);
      }

      ReloadData();
    }

    /// <summary>
    /// Stopping rebuilds instead of clearing, so final states such as completed, errored or stopped
    /// stay visible.
    /// </summary>
    public override void OnDebugStopped(Rhino.Runtime.Code.Code code, IDebugControls controls)
    {
      OnDebugUpdated(code, controls);
    }

    /// <summary>
    /// The icon and color cache is static and shared by all rows, so it is refreshed once here
    /// rather than per cell.
    /// </summary>
    public override void UpdateTheme()
    {
      base.UpdateTheme();
      ItemDrawable.UpdateTheme();
    }

    protected override void OnSelectionChanged(EventArgs e)
    {
      base.OnSelectionChanged(e);

      // Any selected DebuggerViewItem counts as a selection; a null or foreign selection counts as
      // a deselection.
      if (SelectedItem is DebuggerViewItem item)
      {
        // A task row with children forwards its first child instead, so picking a context shows
        // its top frame or first thread rather than nothing.
        if (SelectedItem is DebugTaskItem ti && ti.Children.FirstOrDefault() is DebuggerViewItem di)
        {
          OnThreadOrFrameSelected(di);
        }
        else
        {
          OnThreadOrFrameSelected(item);
        }
      }
      else
      {
        OnThreadOrFrameDeselected();
      }
    }

    private void ToggleContextLock(Rhino.Runtime.Code.Execution.ContextIdentity contextId) => ContextLockToggled?.Invoke(contextId);

    /// <summary>
    /// Only thread and frame rows raise the event; other kinds are ignored. A thread row reports
    /// its current frame, or ExecFrame.Empty when it has none.
    /// </summary>
    private void OnThreadOrFrameSelected(DebuggerViewItem item)
    {
      if (item is DebugThreadItem thread) StackFrameSelectionChanged?.Invoke(thread.Thread, thread.Thread.CurrentFrame ?? ExecFrame.Empty);
      if (item is DebugFrameItem frame) StackFrameSelectionChanged?.Invoke(frame.Thread, frame.Frame);
    }

    private void OnThreadOrFrameDeselected() => StackFrameSelectionChanged?.Invoke(ExecThread.Empty, ExecFrame.Empty);

    /// <summary>
    /// Yields a context once when any of its threads matches a condition. The conditions are: no
    /// frames at all, a single Empty frame, or a frame whose reference points at this code's uri.
    /// </summary>
    private static IEnumerable<ContextIdentity> GetCodeContexts(IDebugData results, int runs, IEnumerable<ContextIdentity> contexts, Rhino.Runtime.Code.Code code)
    {
      // The break after each yield stops a context from being yielded once per matching thread. A
      // context with no threads is never yielded, because the inner loop does not run.
      foreach (var context in contexts)
      {
        var threads = results.GetThreads(runs, context);
        foreach (var thread in threads)
        {
          // No frames means there is data to display, but the content doesn't exist after sandbox execution.
          if (thread.Frames.Length == 0)
          { yield return context; break; }

          // A ExecFrame.Empty frame signifies empty execution transactions with only an initial state run.
          if (thread.Frames.Length == 1 && thread.CurrentFrame == ExecFrame.Empty)
          { yield return context; break; }

          // Match transaction contexts by uri references.
          if (thread.Frames.Any(f => f.Reference.References(code.Uri)))
          { yield return context; break; }
        }
      }
    }

    /// <summary>
    /// The row shape follows the thread count. Zero threads give a generic context row with no
    /// children. One thread gives a thread-context row whose children are that thread's frames
    /// directly. More threads give a generic row with one thread row each and frames beneath those.
    /// </summary>
    private static DebugContextItem CreateItem(
      DebugControlsState controlState,
      IDebugData results,
      ContextIdentity context,
      ExecThread[] threads)
    {
      // The running flag only matters for the zero-thread case.
      bool running = results.IsRunning(context);
      bool current = results.CurrentContext == context;
      switch (threads.Length)
      {
        case 0:
          {
            // With no threads there are no frames to judge, so the state comes from the control
            // state and the running flag alone.
            DebugTaskState taskState = GetTaskState(controlState, running);
            string description = taskState switch
            {
              DebugTaskState.Disconnected => Localization.LocalizeString("Disconnected before being executed", 32),
              DebugTaskState.Stopped => Localization.LocalizeString("Stopped before being executed", 31),
              _ => Localization.LocalizeString("Waiting to be executed. Debugger is connected", 33),
            };
            // Kept collapsed because there are no children to show.
            return new DebugContextGenericItem(context, taskState, current)
            {
              Description = description,
              Expanded = false
            };
          }
        case 1:
          {
            var thread = threads[0];
            var taskState = GetTaskState(controlState, thread, current);
            // Paused states fall through to GetDescription, which adds thread details where
            // available.
            string description = taskState switch
            {
              DebugTaskState.Stopped => Localization.LocalizeString("Stopped", 34),
              DebugTaskState.Disconnected => Localization.LocalizeString("Disconnected", 102),
              DebugTaskState.Awaiting => Localization.LocalizeString("Not Started", 103),
              DebugTaskState.CompletedErrored => Localization.LocalizeString("Completed with errors", 106),
              DebugTaskState.Completed => Localization.LocalizeString("Completed", 107),
              _ => GetDescription(thread.Id, taskState)
            };
            // Expanded only when paused on a breakpoint, so the frames are shown straight away in
            // that case.
            var task = new DebugContextThreadItem(context, taskState, thread, current)
            {
              Description = description,
              Expanded = DebugTaskState.PausedOnBreakPoint == taskState
            };
            // Currency here goes by position: with frames [f0, f1, f2], only f0 is marked current.
            // The multi-thread branch compares against thread.CurrentFrame instead.
            bool isCurrent = true;
            foreach (var frame in thread.Frames)
            {
              var item = new DebugFrameItem(thread, frame, isCurrent);
              task.Children.Add(item);
              isCurrent = false;
            }
            return task;
          }
        default:
          {
            DebugTaskState state = GetTaskState(controlState, threads);
            // Any state not listed, including both paused states, falls to the "at least one
            // thread" text.
            string description = state switch
            {
              DebugTaskState.Stopped => Localization.LocalizeString("Stopped", 306),
              DebugTaskState.Disconnected => Localization.LocalizeString("Disconnected", 307),
              DebugTaskState.Awaiting => Localization.LocalizeString("Not Started", 367),
              DebugTaskState.CompletedErrored => Localization.LocalizeString("Completed with errors in at least one thread", 368),
              DebugTaskState.Completed => Localization.LocalizeString("Completed on all threads", 382),
              _ => Localization.LocalizeString("Paused on at least one thread", 418)
            };
            var task = new DebugContextGenericItem(context, state, current)
            {
              Description = description,
              Expanded = DebugTaskState.PausedOnBreakPoint == state
            };

            foreach (var thread in threads)
            {
              // The thread that results report as current is matched by Id; only that thread can
              // be given PausedOnBreakPoint while attached.
              bool isCurrent = results.CurrentThread.Id == thread.Id;
              var threadState = GetTaskState(controlState, thread, isCurrent);
              var threadItem = new DebugThreadItem(threadState, thread, isCurrent)
              {
                Expanded = DebugTaskState.PausedOnBreakPoint == threadState
              };

              foreach (var frame in thread.Frames)
              {
                // Frames are compared with the thread's CurrentFrame, so at most the matching
                // frame gets the current icon.
                bool isCurrentFrame = thread.CurrentFrame == frame;
                threadItem.Children.Add(new DebugFrameItem(thread, frame, isCurrentFrame));
              }

              task.Children.Add(threadItem);
            }

            return task;
          }
      }
    }

    /// <summary>
    /// The zero-thread mapping is Stopped to Stopped and Disconnected to Completed. Any other
    /// control state gives Completed when the context is not running and Awaiting when it is.
    /// </summary>
    private static DebugTaskState GetTaskState(DebugControlsState controlState, bool running)
    {
      switch (controlState)
      {
        case DebugControlsState.Stopped:
          return DebugTaskState.Stopped;
        case DebugControlsState.Disconnected:
          return DebugTaskState.Completed;
        default:
          if (!running)
            return DebugTaskState.Completed;
          return DebugTaskState.Awaiting;
      }
    }

    /// <summary>
    /// The frame-stack state is checked first and the control state second. A completed stack
    /// always gives Completed, and an errored one always gives CompletedErrored. An empty stack is
    /// Awaiting unless stopped or disconnected. An active stack while attached gives
    /// PausedOnBreakPoint for the current thread and Paused for the others; for example, with two
    /// paused threads, the current one shows the breakpoint icon and the other the plain pause
    /// icon.
    /// </summary>
    private static DebugTaskState GetTaskState(DebugControlsState controlState, ExecThread thread, bool current)
    {
      var frameState = thread.Frames.State;
      switch (frameState)
      {
        case ExecFrameStackState.Empty:
          switch (controlState)
          {
            case DebugControlsState.Attached:
            case DebugControlsState.Detatched:
              return DebugTaskState.Awaiting;
            case DebugControlsState.Stopped:
              return DebugTaskState.Stopped;
            case DebugControlsState.Disconnected:
              return DebugTaskState.Disconnected;
            default:
              return DebugTaskState.Awaiting;
          }
        case ExecFrameStackState.Completed:
          switch (controlState)
          {
            case DebugControlsState.Attached:
            case DebugControlsState.Detatched:
              return DebugTaskState.Completed;
            default:
              return DebugTaskState.Completed;
          }
        case ExecFrameStackState.Errored:
          return DebugTaskState.CompletedErrored;
        default:
          switch (controlState)
          {
            case DebugControlsState.Attached:
              return !current ? DebugTaskState.Paused : DebugTaskState.PausedOnBreakPoint;
            case DebugControlsState.Stopped:
              return DebugTaskState.Stopped;
            case DebugControlsState.Disconnected:
              return DebugTaskState.Disconnected;
            case DebugControlsState.Detatched:
            default:
              return DebugTaskState.Paused;
          }
      }
    }

    private static DebugTaskState GetTaskState(DebugControlsState controlState, ExecThread[] threads)
    {
      return DebugTaskState.Awaiting;
    }

    /// <summary>
    /// The first line is the pause text: breakpoint text for PausedOnBreakPoint and the waiting
    /// text for every other state. Thread details go on a second line only when TryGetThreadInfo
    /// finds any.
    /// </summary>
    private static string GetDescription(ExecThreadId threadId, DebugTaskState state)
    {
      var builder = new StringBuilder();
      if (state == DebugTaskState.PausedOnBreakPoint)
        builder.Append(Localization.LocalizeString("Paused on breakpoint", 528));
      else
        builder.Append(Localization.LocalizeString("Paused (Waiting for thread on breakpoint)", 538));

      if (DebugThreadItem.TryGetThreadInfo(threadId, out string info))
      {
        builder.AppendLine();
        builder.Append(info);
      }
      return builder.ToString();
    }

    /// <summary>
    /// Cell content for one row. It holds the row's item, selection and lock flags as properties,
    /// and each change to those properties triggers a repaint.
    /// </summary>
    private sealed class ItemDrawable : Drawable, System.ComponentModel.INotifyPropertyChanged
    {
      /// <summary>
      /// These colors stay black until UpdateTheme copies them from the active theme.
      /// </summary>
      private static Color s_textColor = Colors.Black;
      private static Color s_activeTextColor = Colors.Black;
      private static Color s_accentTextColor = Colors.Black;
      private static Color s_accentActiveTextColor = Colors.Black;

      /// <summary>
      /// Invoked with the row's context id when the lock icon is clicked.
      /// </summary>
      private readonly Action<Rhino.Runtime.Code.Execution.ContextIdentity> _lockAction;

      /// <summary>
      /// Each icon is replaced only when the theme provides it; otherwise the previous one,
      /// possibly null, is kept, and null icons are simply not drawn.
      /// </summary>
      public static void UpdateTheme()
      {
        var theme = Themes.ThemeRegistry.ActiveTheme;
        s_iconSize = Themes.ThemeRegistry.ActiveTheme.GetIconSize(Themes.IconSize.Compact).Width;
        s_textColor = theme.TextColor;
        s_activeTextColor = theme.ActiveTextColor;
        s_accentTextColor = theme.AccentTextColor;
        s_accentActiveTextColor = theme.AccentActiveTextColor;

        s_taskLockIcons.UpdateTheme();

        if (theme.TryGetIcon("controls.context.taskAwaiting", out Icon icon, Themes.IconStyle.Default, Themes.IconSize.Compact))
          s_taskAwaitingIcon = icon;
        if (theme.TryGetIcon("controls.context.taskPause", out icon, Themes.IconStyle.Default, Themes.IconSize.Compact))
          s_taskPauseIcon = icon;
        if (theme.TryGetIcon("controls.context.taskPauseBreakpoint", out icon, Themes.IconStyle.Default, Themes.IconSize.Compact))
          s_taskPauseBreakpointIcon = icon;
        if (theme.TryGetIcon("controls.context.taskStop", out icon, Themes.IconStyle.Default, Themes.IconSize.Compact))
          s_taskStopIcon = icon;
        if (theme.TryGetIcon("controls.context.taskError", out icon, Themes.IconStyle.Default, Themes.IconSize.Compact))
          s_taskErrorIcon = icon;
        if (theme.TryGetIcon("controls.context.taskUnplugged", out icon, Themes.IconStyle.Default, Themes.IconSize.Compact))
          s_taskUnpluggedIcon = icon;
        if (theme.TryGetIcon("controls.context.taskDone", out icon, Themes.IconStyle.Default, Themes.IconSize.Compact))
          s_taskDoneIcon = icon;
        if (theme.TryGetIcon("controls.context.framePause", out icon, Themes.IconStyle.Default, Themes.IconSize.Compact))
          s_framePauseIcon = icon;
        if (theme.TryGetIcon("controls.context.frameStop", out icon, Themes.IconStyle.Default, Themes.IconSize.Compact))
          s_frameStopIcon = icon;
        if (theme.TryGetIcon("controls.context.frameError", out icon, Themes.IconStyle.Default, Themes.IconSize.Compact))
          s_frameErrorIcon = icon;
        if (theme.TryGetIcon("controls.context.frameUnplugged", out icon, Themes.IconStyle.Default, Themes.IconSize.Compact))
          s_frameUnpluggedIcon = icon;
        if (theme.TryGetIcon("controls.context.frameStack", out icon, Themes.IconStyle.Default, Themes.IconSize.Compact))
          s_frameStackIcon = icon;
      }

      private static readonly IconSet s_taskLockIcons = new("controls.context.lock", Themes.IconSize.Compact);
      /// <summary>
      /// Width of a compact icon, which drives every layout offset in OnPaint; it is zero before
      /// UpdateTheme runs.
      /// </summary>
      private static int s_iconSize;

      private static Icon s_taskAwaitingIcon;
      private static Icon s_taskPauseIcon;
      private static Icon s_taskPauseBreakpointIcon;
      private static Icon s_taskStopIcon;
      private static Icon s_taskErrorIcon;
      private static Icon s_taskUnpluggedIcon;
      private static Icon s_taskDoneIcon;

      private static Icon s_framePauseIcon;
      private static Icon s_frameErrorIcon;
      private static Icon s_frameStopIcon;
      private static Icon s_frameUnpluggedIcon;
      private static Icon s_frameStackIcon;

      private DebuggerViewItem _item;
      public DebuggerViewItem Item
      {
        get => _item;
        // Changing the item resets every per-row flag, the lock hitbox and the hover state, so
        // nothing from the previous item carries over.
        set
        {
          if (_item != value)
          {
            _item = value;
            _isSelected = false;
            _isShowingLock = false;
            _isLocked = false;
            _taskLockHitbox = RectangleF.Empty;
            _taskLockHover = false;
            // The old bindings are dropped first; otherwise the previous context would keep
            // driving this drawable.
            _itemIsShowingLockBinding?.Unbind();
            _itemIsLockedBinding?.Unbind();

            // Only context rows get lock bindings and a description tooltip.
            if (_item is DebugContextItem context)
            {
              // Two-way, so the drawable's IsShowingLock mirrors the context's
              // IsShowingContextLock in both directions.
              _itemIsShowingLockBinding = this.Bind(
                d => d.IsShowingLock,
                context,
                i => i.IsShowingContextLock,
                DualBindingMode.TwoWay
              );
              _itemIsLockedBinding = this.Bind(
                d => d.IsLocked,
                context,
                i => i.IsLockedContext,
                DualBindingMode.TwoWay
              );

              ToolTip = context.Description;
            }

            // Reports the change as "Item" through CallerMemberName and repaints.
            OnPropertyChanged();
          }
        }
      }

      private DualBinding<bool> _itemIsShowingLockBinding;
      private DualBinding<bool> _itemIsLockedBinding;

      private bool _isSelected;
      public bool IsSelected
      {
        get => _isSelected;
        set
        {
          // The equality guard skips notification and repainting when the value has not changed,
          // which also keeps the two-way bindings from echoing back and forth.
          if (_isSelected != value)
          {
            _isSelected = value;
            OnPropertyChanged();
          }
        }
      }

      private bool _isShowingLock;
      public bool IsShowingLock
      {
        get => _isShowingLock;
        set
        {
          if (_isShowingLock != value)
          {
            _isShowingLock = value;
            OnPropertyChanged();
          }
        }
      }

      private bool _isLocked;
      public bool IsLocked
      {
        get => _isLocked;
        set
        {
          if (_isLocked != value)
          {
            _isLocked = value;
            OnPropertyChanged();
          }
        }
      }

      /// <summary>
      /// Area of the lock icon from the last paint. It starts Empty and is reset when the item
      /// changes, so mouse tests miss until a lock has been drawn.
      /// </summary>
      private RectangleF _taskLockHitbox = RectangleF.Empty;

      public ItemDrawable(Action<Rhino.Runtime.Code.Execution.ContextIdentity> action)
      {
        _lockAction = action;
      }

      protected override void OnPaint(PaintEventArgs e)
      {
        base.OnPaint(e);

        Graphics g = e.Graphics;

        var size = Size;
        // Vertical margin that centres the icon, reused as left padding. For a 24-pixel row and a
        // 16-pixel icon, it is 4.
        var iconSpacing = Convert.ToInt32((size.Height - s_iconSize) / 2.0f);

        // If task, draw the current icon a little to the left and include the status text.
        int x = iconSpacing;
        int y = iconSpacing;

        bool isBold = false;

        if (Item is DebugTaskItem ti)
        {
          if (GetTaskIcon(ti) is Icon icon)
            g.DrawImage(icon, new RectangleF(x, y, s_iconSize, s_iconSize));

          // Relies on the declaration order of DebugTaskState: only the current task in a state
          // declared before CompletedErrored is drawn bold.
          isBold = ti.IsCurrent && ti.State < DebugTaskState.CompletedErrored;

          // Add the lock icon if this context is paused.
          if (ti is DebugContextItem contextItem)
          {
            // The lock is drawn only for paused contexts and only while showing locks is enabled.
            if (DebugTaskState.Paused == contextItem.State || DebugTaskState.PausedOnBreakPoint == contextItem.State)
            {
              if (IsShowingLock)
              {
                // Moves past the status icon; with a spacing of 4 and an icon of 16, the lock sits
                // at x = 24, and its rectangle becomes the click hitbox.
                x = x + iconSpacing + s_iconSize;
                _taskLockHitbox = new RectangleF(x, y, s_iconSize, s_iconSize);
                Themes.IconStyle lockStyle = IsLocked ? Themes.IconStyle.Active : Themes.IconStyle.Default;
                lockStyle |= _taskLockHover ? Themes.IconStyle.Hover : lockStyle;

                if (s_taskLockIcons.TryGetIcon(lockStyle, out Icon lockIcon))
                  g.DrawImage(lockIcon, _taskLockHitbox);
              }
            }

            // The thread name is right-aligned. For a width of 200, a spacing of 4 and a 40-pixel
            // name, it is drawn at x = 200 − 4 − 4 − 40 = 152.
            if (contextItem is DebugContextThreadItem threadContextItem && threadContextItem.Thread != ExecThread.Empty)
            {
              int w = size.Width - iconSpacing;

              string threadName = DebugThreadItem.GetThreadName(threadContextItem.Thread.Id);
              var threadNameFont = isBold ? SystemFonts.Bold() : SystemFonts.Default();
              var threadNameSize = (Size)g.MeasureString(threadNameFont, threadName);
              w = w - iconSpacing - threadNameSize.Width;
              var ty = (size.Height - threadNameSize.Height) / 2.0f;
              g.DrawText(threadNameFont, _isSelected ? s_accentTextColor : s_textColor, w, ty, threadName);
            }
          }
        }
        else if (Item is DebugFrameItem fi) // Add line information if a frame. Also align very similar to the pin offset
        {
          // Frame rows are indented by one extra spacing relative to task rows.
          x += iconSpacing; // add a bit of spacing at the front
          var iconRect = new Rectangle(x, iconSpacing, s_iconSize, s_iconSize);
          if (GetFrameIcon(fi) is Icon image)
            g.DrawImage(image, iconRect);

          // The frame's source position is right-aligned in the same way as the thread name.
          string description = fi.Frame.Reference.Position.ToString();
          Font font = SystemFonts.Default();
          SizeF textSize = g.MeasureString(font, description);
          float w = size.Width - iconSpacing - iconSpacing - textSize.Width;
          float h = (size.Height - textSize.Height) / 2.0f;
          g.DrawText(font, _isSelected ? s_accentTextColor : s_textColor, w, h, description);
        }

        // The item's first value is the main label, placed after the last icon. A task row without
        // a lock draws it at 4 + 4 + 16 + 4 = 28, and a frame row at 8 + 4 + 16 + 4 = 32 (spacing
        // 4, icon 16).
        if (Item?.Values[0] is string text)
        {
          x = x + iconSpacing + s_iconSize + iconSpacing;
          Font font = isBold ? SystemFonts.Bold() : SystemFonts.Default();
          var textSize = g.MeasureString(font, text);
          float h = (size.Height - textSize.Height) / 2.0f;
          g.DrawText(font, _isSelected ? s_accentActiveTextColor : s_activeTextColor, x, h, text);
        }
      }

      private bool _taskLockHover;

      protected override void OnMouseMove(MouseEventArgs e)
      {
        base.OnMouseMove(e);

        // Hover is tested against the hitbox from the last paint. The tooltip switches between the
        // lock hint and the context description, and the row is repainted so the hover icon style
        // updates.
        _taskLockHover = _taskLockHitbox.Contains(e.Location);
        if (_taskLockHover)
          ToolTip = Localization.LocalizeString("Follow This Call Stack", 26);
        else
          ToolTip = (Item as DebugContextItem)?.Description;

        Invalidate();
      }

      protected override void OnMouseLeave(MouseEventArgs e)
      {
        base.OnMouseLeave(e);
        // Leaving clears the hover, so the lock style and the tooltip return to normal.
        _taskLockHover = false;
        ToolTip = (Item as DebugContextItem)?.Description;
        Invalidate();
      }

      protected override void OnMouseDown(MouseEventArgs e)
      {
        base.OnMouseDown(e);
        // A press on the lock is marked handled, so it is not passed on as an ordinary press on
        // the row.
        if (_taskLockHover)
          e.Handled = true;
      }

      protected override void OnMouseUp(MouseEventArgs e)
      {
        base.OnMouseUp(e);
        // The lock action fires on release only, and only when the pointer is over the lock of a
        // context row.
        if (_taskLockHover)
          if (Item is DebugContextItem item)
            _lockAction(item.Context);
      }

      private static Icon GetTaskIcon(DebugTaskItem ti)
      {
        // Default and Awaiting share the awaiting icon, so any unlisted state looks like it is
        // waiting.
        switch (ti.State)
        {
          case DebugTaskState.PausedOnBreakPoint:
            return s_taskPauseBreakpointIcon;
          case DebugTaskState.Paused:
            return s_taskPauseIcon;
          case DebugTaskState.CompletedErrored:
            return s_taskErrorIcon;
          case DebugTaskState.Completed:
            return s_taskDoneIcon;
          case DebugTaskState.Stopped:
            return s_taskStopIcon;
          case DebugTaskState.Disconnected:
            return s_taskUnpluggedIcon;
          default:
          case DebugTaskState.Awaiting:
            return s_taskAwaitingIcon;
        }
      }

      private static Icon GetFrameIcon(DebugFrameItem fi)
      {
        // State icons are used only for the current frame of a task row. Every other frame, and
        // any current frame in an unlisted state, gets the plain stack icon.
        if (fi.IsCurrent && fi.Parent is DebugTaskItem ti)
          switch (ti.State)
          {
            case DebugTaskState.Paused:
            case DebugTaskState.PausedOnBreakPoint:
              return s_framePauseIcon;
            case DebugTaskState.Awaiting:
            case DebugTaskState.Completed:
            case DebugTaskState.Stopped:
              return s_frameStopIcon;
            case DebugTaskState.CompletedErrored:
              return s_frameErrorIcon;
            case DebugTaskState.Disconnected:
              return s_frameUnpluggedIcon;
          }

        return s_frameStackIcon;
      }

      #region INotifyPropertyChanged
      public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
      private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string memberName = null)
      {
        // Repaints before notifying, so the visual state follows every property change even with
        // no listeners.
        Invalidate();
        PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(memberName));
      }
      #endregion
    }

    private sealed class ItemCell : BaseCustomCell
    {
      private readonly Action<Rhino.Runtime.Code.Execution.ContextIdentity> _action;

      public ItemCell(Action<Rhino.Runtime.Code.Execution.ContextIdentity> action)
      {
        _action = action;
      }

      /// <summary>
      /// Each created cell gets its own drawable, which shares the view's lock callback.
      /// </summary>
      protected override Control OnCreateCell(CellEventArgs args)
      {
        base.OnCreateCell(args);
        var drawable = new ItemDrawable(_action);
        // Binds the drawable's Item to the row's data context, so it follows whatever item the
        // cell is showing.
        drawable.BindDataContext(
          c => c.Item,
          (DebuggerViewItem i) => i,
          DualBindingMode.TwoWay
        );
        // Follows the cell's selection so that text switches to the accent colors on selected
        // rows.
        drawable.Bind(
          c => c.IsSelected,
          args,
          a => a.IsSelected,
          DualBindingMode.TwoWay
          );
        return drawable;
      }
    }
  }
}
