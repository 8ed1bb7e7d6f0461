/*
 * Shows a script library as a lazily filled tree, loading each folder's contents only when the
 * user expands it. Collapsed folders hold a single message child so the tree can show an expander
 * before their contents exist. Expanding or collapsing runs the library's own expand or reduce
 * work off the UI thread, then calls a subclass hook to rebuild the children. Library change
 * events are paused around that work. Other change events are debounced into one refresh on the UI
 * thread. Expand states can be captured as a Uri-keyed snapshot and replayed after a rebuild.
 */
using RhinoCodeEditor.Editor.QuickAccess;
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Extensions;
using RhinoCodeEditor.Themes;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Interfaces;
using Rhino.Runtime.Code.Observers;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Timers;

namespace RhinoCodeEditor.Editor.Panels.Browsers
{
  internal abstract class BaseBrowserLibraryTray<TTargetLibrary, TFilter, TPath, TCode> : BaseBrowserTreeTray
    where TTargetLibrary : class, ILibrary
    where TFilter : ILibraryFilter
    where TPath : ILibraryPath
    where TCode : ICode
  {
    protected interface ILibraryPathItem : IExpandable<ILibraryPathItem>, ITreeGridItem
    {
      Uri Uri { get; }
    }
    protected class LibraryRootItem : LibraryPathItem
    {
      /// <summary>
      /// Takes the first path of type TPath from the library, so a library with no such path throws
      /// here; it starts expanded and so gets no placeholder child.
      /// </summary>
      public LibraryRootItem(TTargetLibrary library) : base(library.GetPaths().OfType<TPath>().First(), true)
      {
      }
    }
    protected class LibraryPathItem<TLibraryPath> : LibraryUriItem, ILibraryPathItem where TLibraryPath : ILibraryPath
    {
      public TLibraryPath Path { get; protected set; }
      public LibraryPathItem(TLibraryPath path, bool expanded) : base(path.Uri, expanded)
      {
        Path = path;
      }
    }
    protected class LibraryPathItem : LibraryPathItem<TPath>
    {
      public LibraryPathItem(TPath path, bool expanded = false) : base(path, expanded)
      {
      }
    }
    protected class LibraryUriItem : BrowserTreeItem, ILibraryPathItem
    {
      /// <summary>
      /// True whenever a message child is present, which covers both the "Expanding" placeholder
      /// and the error message set after a failed expand.
      /// </summary>
      public bool IsEmpty => Children.OfType<MessageItem>().Any();
      public IEnumerable<ILibraryPathItem> Expandables => Children.OfType<ILibraryPathItem>();
      public LibraryUriItem(Uri uri, bool expanded)
      {
        Uri = uri;
        Title = Uri.GetEndpointTitle();
        Expanded = expanded;
        // A collapsed item gets a placeholder child so the tree draws an expander arrow before any
        // real children have been loaded.
        if (!expanded)
          Reset();
      }
      public LibraryPathExpandStates GetExpandStates()
      {
        var states = new LibraryPathExpandStates();
        GetStates(states, this);
        return states;
      }
      /// <summary>
      /// Two expandables count as the same when their Uris are equal, so a rebuilt item matches the
      /// one it replaced.
      /// </summary>
      public bool IsSameExpandable(IExpandable<ILibraryPathItem> other) => Equals(other as ILibraryPathItem);
      public override void Reset() => Reset(Localization.LocalizeString("Expanding", 522));
      public void Reset(string message)
      {
        base.Reset();
        Children.Add(new MessageItem(message));
      }
      public virtual bool Equals(ILibraryPathItem other)
      {
        if (other == null)
          return false;
        return Uri.Equals(other.Uri);
      }
      /// <summary>
      /// Walks the subtree depth-first and records each expandable's Expanded flag. The ContainsKey
      /// check stops a second item with an already recorded key from being visited again.
      /// </summary>
      protected virtual void GetStates(LibraryPathExpandStates states, ILibraryPathItem item)
      {
        foreach (var child in item.Expandables)
        {
          if (!states.ContainsKey(child))
          {
            states.Add(child, child.Expanded);
            GetStates(states, child);
          }
        }
      }
      class MessageItem : BrowserTreeItem
      {
        public MessageItem(string message)
        {
          Uri = StorageExtensions.EmptyUri;
          // Slot 0 is the image and slot 1 the text, the same layout DrawItem reads; the null
          // image means only the message text is drawn.
          Values = [null, message];
        }
      }
    }
    protected class LibraryPathExpandStates : ExpandStates<ILibraryPathItem>
    {
      public LibraryPathExpandStates() : base(new LibraryPathComparer())
      {
      }
      class LibraryPathComparer : ExpandableComparer
      {
        public override int GetHashCode(ILibraryPathItem obj) => obj.Uri.GetHashCode();
      }
    }
    protected class LibraryScriptItem : BrowserTreeItem
    {
      public LibraryScriptItem(ICode code)
      {
        Code = code;
        Title = code.Title;
        Uri = code.Uri;
        SetImage(code);
      }
      public ICode Code { get; }
      /// <summary>
      /// Icons are tried from most to least specific: one registered for the exact Uri, then one
      /// for the language, then the generic file icon. If none matches, Image is left unset.
      /// </summary>
      protected virtual void SetImage(ICode code)
      {
        if (ThemeRegistry.ActiveTheme.TryGetIcon(Uri, out var icon, IconStyle.Default, IconSize.Compact))
        {
          Image = icon;
          return;
        }
        if (ThemeRegistry.ActiveTheme.TryGetIcon(code.LanguageSpec, out icon, IconStyle.Default, IconSize.Compact))
        {
          Image = icon;
          return;
        }
        if (ThemeRegistry.ActiveTheme.TryGetIcon("files.any", out icon, IconStyle.Default, IconSize.Compact))
          Image = icon;
      }
    }
    protected class LibraryItemDrawable<TItem> : Drawable, INotifyPropertyChanged where TItem : BrowserTreeItem
    {
      /// <summary>
      /// These are shared by every drawable and stay black until UpdateTheme runs, so it must be
      /// called whenever the active theme changes.
      /// </summary>
      protected static SolidBrush s_activeTextBrush = Brushes.Black;
      protected static SolidBrush s_accentActiveTextBrush = Brushes.Black;
      protected static Size s_iconSize;
      public static void UpdateTheme()
      {
        var theme = ThemeRegistry.ActiveTheme;
        s_activeTextBrush = new SolidBrush(theme.ActiveTextColor);
        s_accentActiveTextBrush = new SolidBrush(theme.AccentActiveTextColor);
        s_iconSize = theme.GetIconSize(IconSize.Compact);
      }
      protected TItem m_item;
      public TItem Item
      {
        get => m_item;
        set
        {
          if (m_item != value)
          {
            m_item = value;
            OnItemSet();
          }
        }
      }
      protected virtual void OnItemSet()
      {
        OnPropertyChanged(nameof(OnItemSet));
      }
      protected override void OnPaint(PaintEventArgs e)
      {
        DrawItem(e, Size);
      }
      /// <summary>
      /// Lays out left to right: spacing, then the image centred vertically, then spacing, then
      /// text cut to the remaining width. For example, with spacing 4, height 24 and a 16px image,
      /// the image is drawn at (4, 4) and the text starts at x 24 with width minus 24 pixels left
      /// for it. Drawing stops early if the offset already passes the width.
      /// </summary>
      protected void DrawItem(PaintEventArgs e, Size maxSize)
      {
        if (Item is not BrowserTreeItem cell)
          return;
        var g = e.Graphics;
        int offset = Theme.LayoutSpacing;
        if (offset >= maxSize.Width)
          return;
        if (cell.Values[0] is Image image)
        {
          var y = Convert.ToInt32((maxSize.Height - image.Height) / 2f);
          g.DrawImage(image, offset, y);
          offset += image.Width;
        }
        if (cell.Values[1] is string text)
        {
          offset += Theme.LayoutSpacing;
          if (offset >= maxSize.Width)
            return;
          var font = SystemFonts.Default();
          var textSize = (Size)g.MeasureString(font, text);
          var textY = (maxSize.Height - textSize.Height) / 2f;
          g.DrawText(font, IsSelected ? s_accentActiveTextBrush : s_activeTextBrush, offset, textY, text.FitText(font, maxSize.Width - offset));
        }
      }
      public event PropertyChangedEventHandler PropertyChanged;
      /// <summary>
      /// Repaints before notifying, so listeners see the control already marked for redraw.
      /// </summary>
      protected void OnPropertyChanged([CallerMemberName] string memberName = null)
      {
        Invalidate();
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
      }
      protected bool m_selected;
      public bool IsSelected
      {
        get => m_selected;
        set
        {
          if (m_selected != value)
          {
            m_selected = value;
            OnPropertyChanged();
          }
        }
      }
    }
    /// <summary>
    /// Collapses a burst of calls into one action that runs once the delay has passed with no
    /// further call.
    /// </summary>
    protected class EventDebouncer : IDisposable
    {
      protected readonly Action m_action;
      protected readonly int m_delay;
      protected System.Timers.Timer m_timer;
      public EventDebouncer(Action action, int delay = 250)
      {
        m_action = action;
        m_delay = delay;
        m_timer = new System.Timers.Timer(m_delay) { AutoReset = false };
        // System.Timers.Timer raises Elapsed on a thread-pool thread, so the action must marshal
        // any UI work itself. AutoReset false makes each start fire at most once.
        m_timer.Elapsed += (s, e) => m_action.Invoke();
      }
      /// <summary>
      /// Restarting the timer pushes the deadline back. For example, three calls 100ms apart with
      /// the default 250ms delay run the action once, 250ms after the last call.
      /// </summary>
      public void OnOccured()
      {
        m_timer.Stop();
        m_timer.Start();
      }
      public void Dispose()
      {
        Dispose(true);
        GC.SuppressFinalize(this);
      }
      protected virtual void Dispose(bool disposing)
      {
        if (disposing)
        {
          m_timer?.Dispose();
          m_timer = null;
        }
      }
    }

    /// <summary>
    /// Set only after a refresh on show succeeds, so a failed first load is retried the next time
    /// the tray is shown.
    /// </summary>
    protected bool m_hasBeenShown;
    protected static readonly string m_errorExpandingMsg = Localization.LocalizeString("Error Expanding", 691);
    protected ICollection<BrowserFilter> m_filters = new HashSet<BrowserFilter>();
    protected TTargetLibrary m_library;
    protected EventDebouncer m_debouncer;
    protected LibraryRootItem m_root;
    protected bool ShowExpanded { get; set; } = true;
    public TTargetLibrary Library
    {
      get => m_library;
      protected set
      {
        // SetLibrary is async and is not awaited here, so the setter can return before the root
        // has been expanded and refreshed.
        SetLibrary(value);
      }
    }
    /// <summary>
    /// Read-only unless the library is a mutable storage library that does not report itself
    /// read-only.
    /// </summary>
    public bool IsReadOnly => m_library is not IStorageSiteMutableLibrary mutable || mutable.IsReadOnly;
    public bool HasLibrary => Library is not null;
    public bool HasSelectedPath => SelectedPath is not null;
    public bool HasSelectedCode => SelectedCode is not null;
    public TPath SelectedPath
    {
      // With a script selected, its parent folder's path is used, so actions that need a folder
      // still work. Any other selection yields the default.
      get
      {
        if (m_treeControl.SelectedItem is LibraryPathItem item)
          return item.Path;
        if (m_treeControl.SelectedItem is LibraryScriptItem scriptItem)
        {
          if (scriptItem.Parent is LibraryPathItem treeItem)
            return treeItem.Path;
        }
        return default;
      }
    }
    public TCode SelectedCode
    {
      get
      {
        // A selected script whose code is not a TCode yields the default, the same as having no
        // selection.
        if (m_treeControl.SelectedItem is LibraryScriptItem item && item.Code is TCode code)
          return code;
        return default;
      }
    }
    public event EventHandler<ExpandErrorArgs> ExpandError;
    protected BaseBrowserLibraryTray(string header) : base(header)
    {
      m_treeControl.Expanded += OnItemExpanded;
      m_treeControl.Collapsed += OnItemCollapsed;
      m_treeControl.MouseUp += OnMouseUp;
    }
    protected override void ClearContents()
    {
      ClearTree();
    }
    protected virtual void UpdateFilters(IEnumerable<BrowserFilter> filters)
    {
      m_filters = new HashSet<BrowserFilter>(filters);
    }
    public override void UpdateStyle(RCE rce)
    {
      base.UpdateStyle(rce);
      if (m_library is null)
        return;
      RefreshAsync();
    }
    public override bool HasContent
    {
      get
      {
        // A tray with no library never reports content, whatever the base tree holds.
        return m_library is not null && base.HasContent;
      }
    }
    protected virtual void BeginRefresh()
    {
      m_header.ShowProgress(ControlTrayMessageKind.Warning);
    }
    protected virtual void EndRefresh()
    {
      m_header.ClearProgress();
    }
    protected abstract Task<Result> RefreshAsync();
    protected async void OnItemExpanded(object sender, TreeGridViewItemEventArgs e)
    {
      // e.Item is typed as ITreeGridItem, so this calls the general overload, which handles both
      // path and plain Uri items. On success only this item is reloaded, and a failure is raised
      // as ExpandError.
      var result = await ExpandItemAsync(e.Item, GetLibraryFilter());
      if (result.Success)
        m_treeControl.ReloadItem(e.Item);
      else
        OnTreeExpandError(this, new(result));
    }
    /// <summary>
    /// Subclasses fill the item's children here, after any library-side expansion has finished.
    /// </summary>
    protected abstract Task<Result> ExpandItemAsync(LibraryPathItem item, TFilter filter);
    protected async void OnItemCollapsed(object sender, TreeGridViewItemEventArgs e)
    {
      var result = await ReduceItemAsync(e.Item);
      if (result.Success)
        m_treeControl.ReloadItem(e.Item);
      else
        OnTreeExpandError(this, new(result));
    }
    protected virtual void OnItemContextMenu(BrowserTreeItem item)
    {
    }
    protected abstract TFilter GetLibraryFilter();
    protected virtual void OnBeginListenForChanges(TTargetLibrary library)
    {
      if (library is null)
        return;

      library.Changed += OnLibraryChanged;
    }
    protected virtual void OnEndListenForChanges(TTargetLibrary library)
    {
      if (library is null)
        return;

      library.Changed -= OnLibraryChanged;
    }
    /// <summary>
    /// Replays a snapshot from GetExpandStates after a rebuild. Children are copied first because
    /// expanding a child replaces the children of the items below it. Recursion runs even when a
    /// child stays collapsed.
    /// </summary>
    protected async Task SetExpandStatesAsync(LibraryPathExpandStates states, ILibraryPathItem item, TFilter filter)
    {
      if (states is null)
        return;

      if (item is null)
        throw new ArgumentNullException(nameof(item));
      var children = item.Expandables.ToArray();
      foreach (var child in children)
      {
        if (states.TryGetValue(child, out var expanded) && expanded)
          await ExpandItemAsync((ITreeGridItem)child, filter);
        await SetExpandStatesAsync(states, child, filter);
      }
    }
    protected virtual async Task<Result> ExpandItemAsync(ITreeGridItem treeitem, TFilter filter)
    {
      var res = Result.Ok;
      if (treeitem is LibraryPathItem path)
      {
        // Only a fast library whose path is not yet expanded needs the library-side Expand. Other
        // libraries go straight to the subclass hook.
        if (m_library is IFastLibrary fastLib && !fastLib.IsExpanded(path.Path))
        {
          Enabled = false;
          BeginRefresh();
          await Task.Run(() =>
          {
            // Change listening is paused during the library's own expansion so that its change
            // events do not set off a debounced full refresh. It is resumed after the catch, so a
            // failed expand does not leave the tray deaf to changes.
            OnEndListenForChanges(m_library);
            try
            {
              fastLib.Expand(path.Path, filter);
            }
            catch (Exception ex)
            {
              RhinoCode.Logger.Error($"Error expanding path {path.Path} of library {fastLib} | {ex}");
              res = Result.Fail(ex.Message, ex);
            }
            OnBeginListenForChanges(m_library);
          });
          EndRefresh();
          Enabled = true;
        }
        // A failure in either step replaces the children with the error message, which keeps the
        // expander visible so the user can try again.
        if (res.Success)
        {
          BeginRefresh();
          res = await ExpandItemAsync(path, filter);
          if (res.Success)
            path.Expanded = true;
          else
            path.Reset(m_errorExpandingMsg);
          EndRefresh();
        }
        else
          path.Reset(m_errorExpandingMsg);
      }
      else if (treeitem is LibraryUriItem uri)
        uri.Expanded = true;
      return res;
    }
    protected virtual async Task<Result> ReduceItemAsync(ITreeGridItem treeitem)
    {
      var res = Result.Ok;
      if (treeitem is LibraryPathItem path)
      {
        // The placeholder goes back in before the library is reduced, so the item can be expanded
        // again later.
        path.Reset();
        if (m_library is IFastLibrary fastLib && fastLib.IsExpanded(path.Path))
        {
          Enabled = false;
          BeginRefresh();
          await Task.Run(() =>
          {
            OnEndListenForChanges(m_library);
            try
            {
              fastLib.Reduce(path.Path);
            }
            catch (Exception ex)
            {
              RhinoCode.Logger.Error($"Error reducing path {path.Path} of library {fastLib} | {ex}");
              res = Result.Fail(ex.Message, ex);
            }
            OnBeginListenForChanges(m_library);
          });
          EndRefresh();
          Enabled = true;
        }
        // On failure the children are cleared with no placeholder, leaving the item without an
        // expander.
        if (res.Success)
        {
          BeginRefresh();
          res = await ReduceItemAsync(path);
          if (res.Success)
            path.Expanded = false;
          else
            path.Children.Clear();
          EndRefresh();
        }
        else
          path.Children.Clear();
      }
      else if (treeitem is LibraryUriItem uri)
        uri.Expanded = false;
      return res;
    }
    /// <summary>
    /// No extra work is needed to collapse by default; subclasses override this to release what
    /// they built when expanding.
    /// </summary>
    protected virtual Task<Result> ReduceItemAsync(LibraryPathItem item)
    {
      return Task.FromResult(Result.Ok);
    }
    protected virtual void OnTreeExpandError(object sender, ExpandErrorArgs e)
    {
      ExpandError?.Invoke(this, e);
    }
    /// <summary>
    /// Order matters here: the old library is unhooked before the swap, and the new one is hooked
    /// only after its root has been expanded and refreshed, so setup changes fire no refresh. A
    /// root that fails to expand skips the refresh but is still listened to.
    /// </summary>
    private async Task SetLibrary(TTargetLibrary library)
    {
      if (m_library == library)
        return;
      if (m_library is not null)
        OnEndListenForChanges(m_library);
      m_library = library;
      if (m_library is null)
      {
        ClearTree();
        OnLibrarySet();
        return;
      }
      var expand = true;
      var rootPath = m_library.GetPaths().First();
      if (m_library is IFastLibrary fastLibrary && !fastLibrary.IsExpanded(rootPath))
      {
        try
        {
          // This runs on the calling thread, unlike item expansion, which is moved to a background
          // task.
          fastLibrary.Expand(rootPath, GetLibraryFilter());
        }
        catch (Exception ex)
        {
          RhinoCode.Logger.Error($"Error expanding path {rootPath} of library {fastLibrary} | {ex}");
          expand = false;
        }
      }
      if (expand)
        await RefreshAsync();
      OnBeginListenForChanges(m_library);
      OnLibrarySet();
    }
    /// <summary>
    /// Each library gets a fresh debouncer. When it fires, AsyncInvoke brings the refresh back to
    /// the UI thread, and listening is paused while the tree reloads. Selection change is raised
    /// afterwards because selected items may have been replaced.
    /// </summary>
    protected virtual void OnLibrarySet()
    {
      m_debouncer?.Dispose();
      m_debouncer = null;
      if (m_library is not null)
      {
        m_debouncer = new EventDebouncer(() =>
        {
          Application.Instance.AsyncInvoke(async () =>
          {
            OnEndListenForChanges(m_library);
            await RefreshAsync();
            OnBeginListenForChanges(m_library);
            OnSelectionChanged();
          });
        });
      }
    }
    protected virtual void OnLibraryChanged(ILibrary library)
    {
      m_debouncer?.OnOccured();
    }
    private void OnMouseUp(object sender, MouseEventArgs e)
    {
      base.OnMouseUp(e);
      if (e.Buttons.HasFlag(MouseButtons.Alternate))
      {
        // A right-click first selects the item under the cursor, so SelectedPath and SelectedCode
        // describe that item when the context menu opens.
        if (m_treeControl.GetCellAt(e.Location)?.Item is BrowserTreeItem item)
        {
          m_treeControl.SelectedItem = item;
          OnItemContextMenu(item);
        }
      }
    }
    protected override async void OnShown(EventArgs e)
    {
      base.OnShown(e);
      if (m_hasBeenShown)
        return;

      m_hasBeenShown = (await RefreshAsync()).Success;
    }
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (m_library is not null)
        {
          m_library.Changed -= OnLibraryChanged;
          // Events is turned off on the library as well as the Changed handler being removed when
          // the tray is disposed.
          m_library.Events = false;
          m_library = default;
        }
        m_debouncer?.Dispose();
        m_debouncer = null;
        m_treeControl.Expanded -= OnItemExpanded;
        m_treeControl.Collapsed -= OnItemCollapsed;
        m_treeControl.MouseUp -= OnMouseUp;
      }
      base.Dispose(disposing);
    }
  }
}
