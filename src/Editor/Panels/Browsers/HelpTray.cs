/*
 * Shows a searchable help browser: a tree of editor libraries (Python 2 modules first, then each
 * registered platform's libraries) with a search box above it. RefreshAsync rebuilds the top-level
 * rows, and expanding a path row asks its library to expand that path on a background thread with
 * a filter derived from the current search criteria. Typing only validates the text and raises
 * SearchCriteriaChanged. Re-filtering happens when UpdateState sees changed help criteria, stores
 * them and re-expands every expanded top-level row. Each path row keeps the filter it was last
 * expanded with, which drives its filter icon, its context menu and how its children inherit
 * filtering.
 */
using RhinoCodeEditor.Editor.Commands;
using SearchBox = RhinoCodeEditor.Controls.SearchBox;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Eto;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Platform;
using Rhino.UI;
using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Themes;
namespace RhinoCodeEditor.Editor.Panels.Browsers;
internal sealed class HelpTray : BaseBrowserLibraryTray<EditorLibrary, EditorLibraryFilter, EditorLibraryPath, ICode>, IStatedControl
{
  /// <summary>
  /// Data store of the tree; its children are the top-level library rows, cleared and refilled by
  /// every RefreshAsync.
  /// </summary>
  private readonly BrowserTreeItem _root;
  private readonly SearchBox _searchBox;
  private readonly ControlTray _searchTextTray;
  /// <summary>
  /// Criteria without a search term; TryGetCriteria combines them with the live search box text to
  /// get the effective criteria.
  /// </summary>
  private HelpTrayCriteria _criteriaOptions;
  /// <summary>
  /// Set for the whole of RefreshAsync so overlapping refresh requests (theme change, platform
  /// registration, legacy toggle) return at once instead of clearing the root mid-rebuild.
  /// </summary>
  private bool _refreshing;
  private bool _showLegacyLibs;

  private static readonly string s_toggleSearchFilterTitle = Localization.LocalizeString("Toggle Filter", 755);

  private static readonly string s_enableSearchFilterTitle = Localization.LocalizeString("Enable Filter", 756);

  private static readonly string s_enableSearchFilterTooltip = Localization.LocalizeString("Filter all child items using active filter", 757);

  private static readonly string s_disableSearchFilterTitle = Localization.LocalizeString("Disable Filter", 758);

  private static readonly string s_disableSearchFilterTooltip = Localization.LocalizeString("Show all available child items. No filtering", 619);

  private static readonly string s_openInBrowserTitle = Localization.LocalizeString("Open Help In Browser", 620);
  public HelpTray(RCE rce) : base(Localization.LocalizeString("Help", 387))
  {
    _root = new BrowserTreeItem();
    _criteriaOptions = HelpTrayCriteria.None;
    _searchBox = new SearchBox(500d);

    // The four toggle and clear buttons are created from the editor's active commands, so their
    // behaviour lives in those commands rather than in this tray.
    var commands = rce.ActiveCommands;
    _searchTextTray = new ControlTray { LeftTrayFit = true };
    _searchTextTray.LeftTray.AddToTray(_searchBox, true);
    _searchTextTray.RightTray.Padding = new Padding(0, 0, Theme.LayoutPadding, 0);
    _searchTextTray.RightTray.AddToTray(commands.Find<HelpToggleMatchCaseCommand>().CreateButton());
    _searchTextTray.RightTray.AddToTray(commands.Find<HelpToggleWholeWordCommand>().CreateButton());
    _searchTextTray.RightTray.AddToTray(commands.Find<HelpToggleRegexCommand>().CreateButton());
    _searchTextTray.RightTray.AddToTray(commands.Find<HelpClearSearchCommand>().CreateButton());

    // A single column whose custom cell draws each row plus a clickable filter icon; clicking the
    // icon calls FilterToggled with that row.
    m_treeControl.Columns.Add(new GridColumn
    {
      DataCell = new ItemCell(FilterToggled),
      AutoSize = true,
      Resizable = false,
      Editable = false,
      Expand = true
    });
    m_container.Content = new TableLayout { Rows = { _searchTextTray, m_treeControl } };

    // TextChangedNoDelay only flags invalid text, while TextChanged raises SearchCriteriaChanged;
    // both handlers and the platform handler are detached in Dispose.
    _searchBox.TextChangedNoDelay += new EventHandler(OnSearchTermChangedVerify);
    _searchBox.TextChanged += new EventHandler<EventArgs>(OnSearchTermChanged);
    RhinoCode.Platforms.Registered += new Rhino.Runtime.Code.Registry.ItemRegisterd<IPlatform>(OnPlatformRegistered);
  }

  public bool ShowLegacyLibraries
  {
    get => _showLegacyLibs;
    // Legacy libraries are skipped while the root is populated, so changing this needs a full
    // rebuild to take effect.
    set
    {
      _showLegacyLibs = value;
      RefreshAsync();
    }
  }

  /// <inheritdoc />
  public override BrowsersTray TrayType => BrowsersTray.Help;

  StateScope IStatedControl.StateScope { get; } = StateScope.AnyState;

  /// <summary>
  /// Raised only for text that forms valid criteria; the tray does not filter on it directly, and
  /// filtering runs when UpdateState later sees HelpSearchCriteriaChanged.
  /// </summary>
  public event HelpTrayTermChangedHandler SearchCriteriaChanged;

  public void FocusSearchBox()
  {
    _searchBox.Focus();
  }

  public void ShowError()
  {
    _searchBox.ShowError(true);
  }

  /// <summary>
  /// HelpTreeLibraryItem derives from HelpTreePathItem, so top-level rows match the first test;
  /// returns null with no selection.
  /// </summary>
  public EditorLibrary GetSelectedLibrary()
  {
    if (m_treeControl.SelectedItem is HelpTreePathItem pathItem)
      return pathItem.Library;
    if (m_treeControl.SelectedItem is HelpTreeEntryItem entryItem)
      return entryItem.Library;
    return null;
  }

  /// <summary>
  /// Returns the card of the selected path or entry, or null when the selection has no card.
  /// </summary>
  public EditorLibraryCard GetSelectedCard()
  {
    EditorLibraryCard card;
    if (m_treeControl.SelectedItem is HelpTreePathItem pathItem && (card = pathItem.Path.Card) != null)
      return card;
    EditorLibraryCard entryCard;
    if (m_treeControl.SelectedItem is HelpTreeEntryItem entryItem && (entryCard = entryItem.Entry.Card) != null)
      return entryCard;
    return null;
  }

  /// <summary>
  /// Options are stored before the text is written back, so the Search that follows combines the
  /// new options with the new term; Search is started without being awaited.
  /// </summary>
  public void UpdateState(RCE rce)
  {
    IState activeState = rce.ActiveState;
    IStateChange currentChange = activeState.CurrentChange;
    SetInputBoxStates(rce);
    if (!currentChange.HelpSearchCriteriaChanged)
      return;
    SetCriteriaOptions(activeState.ActiveHelpSearchCriteria);
    SetInputBoxContents(activeState.ActiveHelpSearchCriteria);
    Search();
  }

  /// <inheritdoc />
  public override void UpdateStyle(RCE rce)
  {
    base.UpdateStyle(rce);
    _searchTextTray.UpdateTheme();
    MatchTrayColors();
    ItemDrawable.UpdateTheme();
    // Rebuilds only after the tray has been shown and when no rebuild is running, so rows pick up
    // icons for the new theme.
    if (!m_hasBeenShown || _refreshing)
      return;
    RefreshAsync();
  }

  /// <inheritdoc />
  protected override void OnShown(EventArgs e)
  {
    base.OnShown(e);
    MatchTrayColors();
  }

  private void MatchTrayColors()
  {
    bool enabled = _searchBox.Enabled;
    Theme activeTheme = ThemeRegistry.ActiveTheme;
    // Gives the button tray the same background as the search field, active or inactive.
    _searchTextTray.RightTray.BackgroundColor = enabled ? activeTheme.ActiveEntryFieldColor : activeTheme.EntryFieldColor;
  }

  /// <inheritdoc />
  protected override async Task<Result> RefreshAsync()
  {
    // Returns Ok at once if a rebuild is already running, and also after a rebuild in which some
    // libraries failed to load.
    if (_refreshing)
      return Result.Ok;
    m_treeControl.Enabled = false;
    _refreshing = true;
    BeginRefresh();
    _root.Children.Clear();
    await RefreshPythonLibrariesAsync();
    // Each platform has its own try block, so one failing platform is logged and the others still
    // get rows.
    foreach (IPlatform platform in RhinoCode.Platforms)
    {
      try
      {
        // Enumerating the platform's libraries runs on the thread pool so the UI thread is not
        // blocked; the loop continues after the await.
        foreach (EditorLibrary editorLibrary in await Task.Run(() => platform.EditorLibraries.ToArray()))
        {
          if (!editorLibrary.IsLegacy || ShowLegacyLibraries)
            _root.Children.Add(new HelpTreeLibraryItem(editorLibrary));
        }
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error creating platform {platform.Id} help | {ex}");
      }
    }
    // The data store is reassigned after the root is refilled so the tree shows the new children.
    m_treeControl.DataStore = _root;
    EndRefresh();
    _refreshing = false;
    m_treeControl.Enabled = true;
    return Result.Ok;
  }

  /// <inheritdoc />
  protected override async Task<Result> ExpandItemAsync(ITreeGridItem treeitem, EditorLibraryFilter filter)
  {
    // For help path rows the incoming filter is replaced by the one TryGetFilter derives; with
    // useParentAnyFilter true, a child of an unfiltered parent stays unfiltered. If the criteria
    // are invalid at the top level, no help expansion happens and only the base runs.
    if (treeitem is HelpTreePathItem pathItem && TryGetFilter(pathItem, true, out EditorLibraryFilter pathFilter))
      await ExpandItemAsync(pathItem, pathFilter);
    return await base.ExpandItemAsync(treeitem, filter);
  }

  private async Task<Result> ExpandItemAsync(HelpTreePathItem pathItem, EditorLibraryFilter filter)
  {
    // The placeholder is shown before the slow expansion so the row reads "Searching" while a
    // filtered expansion runs.
    pathItem.ShowExpandMessage(filter);
    BeginRefresh();
    await pathItem.ExpandAsync(filter);
    EndRefresh();
    return Result.Ok;
  }

  /// <inheritdoc />
  protected override Task<Result> ExpandItemAsync(
    LibraryPathItem item,
    EditorLibraryFilter filter)
  {
    // Completes immediately with Ok without expanding anything.
    return Task.FromResult(Result.Ok);
  }

  /// <inheritdoc />
  protected override Task<Result> ReduceItemAsync(ITreeGridItem treeitem)
  {
    // Help path rows drop their children, clear their filter and release the library path before
    // the base collapse runs.
    if (treeitem is HelpTreePathItem helpTreePathItem)
      helpTreePathItem.Reduce();
    return base.ReduceItemAsync(treeitem);
  }

  /// <inheritdoc />
  protected override EditorLibraryFilter GetLibraryFilter()
  {
    HelpTrayCriteria criteria;
    // Invalid search text yields AnyEntry, which means unfiltered.
    return TryGetCriteria(out criteria) ? criteria.ToEditorLibraryFilter() : EditorLibraryFilter.AnyEntry;
  }

  /// <inheritdoc />
  protected override void OnItemContextMenu(BrowserTreeItem item)
  {
    base.OnItemContextMenu(item);
    switch (item)
    {
      case HelpTreePathItem pathItem:
        new HelpMenu(this, pathItem).Show();
        break;
      case HelpTreeEntryItem entryItem:
        new HelpMenu(this, entryItem).Show();
        break;
    }
  }

  /// <summary>
  /// Only top-level rows that are currently expanded are re-expanded; collapsed rows get the
  /// current filter when they are next expanded.
  /// </summary>
  private async Task Search()
  {
    EditorLibraryFilter searchFilter = GetLibraryFilter();
    foreach (HelpTreePathItem pathItem in _root.Children.OfType<HelpTreePathItem>().Where(pi => pi.Expanded))
    {
      if ((await ExpandItemAsync(pathItem, searchFilter)).Success)
        m_treeControl.ReloadItem(pathItem);
    }
  }

  private async Task RefreshPythonLibrariesAsync()
  {
    // No Python 2 language means no Python rows.
    ILanguage python = RhinoCode.Languages.QueryLatest(LanguageSpec.Python2);
    if (python == null)
      return;
    // If the language is not ready yet, the handler below runs a rebuild once it is. The single
    // try block means a failure stops the remaining modules, but rows already added stay.
    if (python.Status.IsReady)
    {
      try
      {
        EditorLibrary lib = await Task.Run(() => python.Support.GetLibrary());
        if (lib != null)
          _root.Children.Add(new HelpTreeLibraryItem(lib));
        EditorLibrary rhinoscriptLibrary = await Task.Run(() => python.Support.GetLibrary("rhinoscript"));
        // The "rhinoscript" library is shown under the title rhinoscriptsyntax.
        if (rhinoscriptLibrary != null)
          _root.Children.Add(new HelpTreeLibraryItem("rhinoscriptsyntax", rhinoscriptLibrary));
        EditorLibrary scriptcontextLibrary = await Task.Run(() => python.Support.GetLibrary("scriptcontext"));
        if (scriptcontextLibrary != null)
          _root.Children.Add(new HelpTreeLibraryItem(scriptcontextLibrary));
        EditorLibrary rhinocompatLibrary = await Task.Run(() => python.Support.GetLibrary("rhinocompat"));
        if (rhinocompatLibrary != null)
          _root.Children.Add(new HelpTreeLibraryItem(rhinocompatLibrary));
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error(string.Format("Error creating python 2 help | {0}", ex));
      }
    }
    else
      python.Status.StatusChanged += new LanguageStatusEventHandler(OnPythonStatusChanged);
  }

  private async Task FilterToggledAsync(BrowserTreeItem item)
  {
    if (!(item is HelpTreePathItem pitem))
      return;
    // Toggles filtering: an unfiltered row takes its parent's filter, or the current criteria when
    // the parent is unfiltered or absent; a filtered row, or one whose criteria are invalid, goes
    // back to AnyEntry. E.g. an unfiltered top-level row with valid text is expanded with that
    // text's filter, and a second toggle expands it with AnyEntry.
    if (!(pitem.LastFilter == EditorLibraryFilter.AnyEntry) || !TryGetFilter(pitem, false, out EditorLibraryFilter filter))
      filter = EditorLibraryFilter.AnyEntry;
    if (!(await ExpandItemAsync(pitem, filter)).Success)
      return;
    m_treeControl.ReloadItem(pitem);
  }

  private void OnSearchTermChangedVerify(object sender, EventArgs e)
  {
    HelpTrayCriteria criteria;
    _searchBox.ShowError(!TryGetCriteria(out criteria));
  }

  /// <summary>
  /// Invalid text raises nothing; exceptions thrown by subscribers are logged instead of escaping
  /// the text event.
  /// </summary>
  private void OnSearchTermChanged(object sender, EventArgs e)
  {
    try
    {
      HelpTrayCriteria criteria;
      if (!TryGetCriteria(out criteria))
        return;
      HelpTrayTermChangedHandler criteriaChanged = SearchCriteriaChanged;
      if (criteriaChanged == null)
        return;
      criteriaChanged(criteria);
    }
    catch (Exception ex)
    {
      RhinoCode.Logger.Error(string.Format("Error updating help search criteria | {0}", ex));
    }
  }

  private void SetInputBoxStates(RCE rce)
  {
  }

  private void SetInputBoxContents(HelpTrayCriteria criteria)
  {
    // The handler is detached and AllowTextChanged turned off while the term is written back, so
    // this programmatic change does not raise SearchCriteriaChanged again.
    _searchBox.TextChanged -= new EventHandler<EventArgs>(OnSearchTermChanged);
    _searchBox.AllowTextChanged = false;
    _searchBox.ShowError(false);
    _searchBox.Text = criteria.SearchTerm;
    _searchBox.AllowTextChanged = true;
    _searchBox.TextChanged += new EventHandler<EventArgs>(OnSearchTermChanged);
  }

  private void SetCriteriaOptions(HelpTrayCriteria criteria)
  {
    HelpTrayCriteria options;
    // When TryWithNoSearch fails, the previous options stay in effect.
    if (!criteria.TryWithNoSearch(out options))
      return;
    _criteriaOptions = options;
  }

  /// <summary>
  /// Rows under a path row inherit the parent's last filter. With useParentAnyFilter false, an
  /// unfiltered parent falls back to the current criteria. Top-level rows always use the current
  /// criteria. Returns false only when the criteria cannot be built from the search text.
  /// </summary>
  private bool TryGetFilter(HelpTreePathItem path, bool useParentAnyFilter, out EditorLibraryFilter filter)
  {
    filter = null;
    if (path.Parent is HelpTreePathItem parent)
    {
      filter = parent.LastFilter;
      if (!useParentAnyFilter && EditorLibraryFilter.AnyEntry == filter)
      {
        HelpTrayCriteria criteria;
        if (!TryGetCriteria(out criteria))
          return false;
        filter = criteria.ToEditorLibraryFilter();
        return true;
      }
      return true;
    }
    HelpTrayCriteria rootCriteria;
    if (!TryGetCriteria(out rootCriteria))
      return false;
    filter = rootCriteria.ToEditorLibraryFilter();
    return true;
  }

  private bool TryGetCriteria(out HelpTrayCriteria criteria)
  {
    // Returns false when the search box text is not valid for the current options, e.g. when a
    // regex search is selected.
    return _criteriaOptions.TryWithSearch(_searchBox.Text, out criteria);
  }

  private void FilterToggled(BrowserTreeItem item)
  {
    // Adapts the async toggle to the Action the cell expects; the task is not awaited.
    FilterToggledAsync(item);
  }

  private void OnPythonStatusChanged(ILanguage python, ProgressChangedEventArgs args)
  {
    if (!python.Status.IsReady)
      return;
    // Unsubscribes once ready so the rebuild happens once, and posts it to the UI application
    // through AsyncInvoke.
    python.Status.StatusChanged -= new LanguageStatusEventHandler(OnPythonStatusChanged);
    Application.Instance.AsyncInvoke(async() => await RefreshAsync());
  }

  private void OnPlatformRegistered(IPlatform item)
  {
    // Registrations before the tray is first shown do not trigger a rebuild.
    if (!m_hasBeenShown)
      return;
    RefreshAsync();
  }

  /// <inheritdoc />
  protected override void Dispose(bool disposing)
  {
    if (disposing)
    {
      // The platform registry is static, so without detaching it would keep a reference to this
      // tray through the handler.
      _searchBox.TextChangedNoDelay -= new EventHandler(OnSearchTermChangedVerify);
      _searchBox.TextChanged -= new EventHandler<EventArgs>(OnSearchTermChanged);
      RhinoCode.Platforms.Registered -= new Rhino.Runtime.Code.Registry.ItemRegisterd<IPlatform>(OnPlatformRegistered);
    }
    base.Dispose(disposing);
  }

  /// <summary>
  /// Draws a row and, for path rows, a filter icon at the right edge; it tracks hover over that
  /// icon and calls the action when the icon is clicked.
  /// </summary>
  private sealed class ItemDrawable : LibraryItemDrawable<BrowserTreeItem>
  {
    private readonly Action<BrowserTreeItem> _action;
    /// <summary>
    /// Shared by all drawables; UpdateTheme refreshes it together with the base images.
    /// </summary>
    private static readonly IconSet s_filterIcon = new IconSet("controls.filter", IconSize.Compact);

    public static void UpdateTheme()
    {
      LibraryItemDrawable<BrowserTreeItem>.UpdateTheme();
      s_filterIcon.UpdateTheme();
    }

    /// <inheritdoc />
    public ItemDrawable()
    {
    }

    public ItemDrawable(Action<BrowserTreeItem> action) : this()
    {
      this._action = action;
    }
    /// <summary>
    /// Set in OnPaint and used for hit testing; it stays empty until the icon has been drawn.
    /// </summary>
    private RectangleF _filterButtonRect = RectangleF.Empty;
    private bool _filterButtonHover;
    private bool _hasFilter;

    /// <inheritdoc />
    protected override void OnItemSet()
    {
      // Drawables are reused for other items, so hover and icon state from the previous item are
      // cleared.
      this._filterButtonRect = RectangleF.Empty;
      this._filterButtonHover = false;
      this._hasFilter = false;
      base.OnItemSet();
    }

    /// <inheritdoc />
    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);
      // Hover is tracked only while the icon is visible, selected or filtered, matching the
      // showFilter test in OnPaint.
      if (!this.IsSelected && !this._hasFilter)
        return;
      this._filterButtonHover = this._filterButtonRect.Contains(e.Location);
      if (this._filterButtonHover)
        this.ToolTip = s_toggleSearchFilterTitle;
      this.Invalidate();
    }

    /// <inheritdoc />
    protected override void OnMouseLeave(MouseEventArgs e)
    {
      base.OnMouseLeave(e);
      this._filterButtonHover = false;
      this.ToolTip = null;
      this.Invalidate();
    }

    /// <inheritdoc />
    protected override void OnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown(e);
      if ((!this.IsSelected && !this._hasFilter) || !this._filterButtonHover)
        return;
      // Marking the press handled keeps the tree from also acting on a click that lands on the
      // icon.
      e.Handled = true;
    }

    /// <inheritdoc />
    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);
      // The toggle fires on release while the pointer is still over the icon.
      if (!this._filterButtonHover)
        return;
      this._action(this.Item);
    }

    /// <inheritdoc />
    protected override void OnPaint(PaintEventArgs e)
    {
      Graphics graphics = e.Graphics;
      Size size = this.Size;
      if (this.Item is HelpTreePathItem item)
      {
        this._hasFilter = item.LastFilter != EditorLibraryFilter.AnyEntry;
        bool showFilter = this.IsSelected || this._hasFilter;
        IconStyle iconStyle = this._hasFilter ? IconStyle.Selected : IconStyle.Default;
        if (this._filterButtonHover)
          iconStyle |= IconStyle.Hover;
        Icon icon;
        if (showFilter && s_filterIcon.TryGetIcon(iconStyle, out icon))
        {
          // The icon is a square of the icon width, placed one padding from the right and centred
          // vertically. E.g. with a 300×24 row, a 16-pixel icon and padding 4: iconX = 280, iconY
          // = 4, and the text is drawn 276 wide so it stops before the icon.
          int iconX = size.Width - s_iconSize.Width - Theme.LayoutPadding;
          int iconY = Convert.ToInt32((size.Height - s_iconSize.Width) / 2);
          this.DrawItem(e, new Size(iconX - Theme.LayoutPadding, size.Height));
          this._filterButtonRect = new RectangleF(iconX, iconY, s_iconSize.Width, s_iconSize.Width);
          graphics.DrawImage(icon, this._filterButtonRect);
          return;
        }
        // If the icon cannot be found for this style, the row is painted normally without it.
        base.OnPaint(e);
      }
      else
        base.OnPaint(e);
    }
  }

  private sealed class ItemCell : BaseCustomCell
  {
    private readonly Action<BrowserTreeItem> _action;

    /// <inheritdoc />
    public ItemCell(Action<BrowserTreeItem> action)
    {
      this._action = action;
    }

    /// <inheritdoc />
    protected override Control OnCreateCell(CellEventArgs args)
    {
      base.OnCreateCell(args);
      ItemDrawable drawable = new ItemDrawable(this._action);
      // The drawable's Item follows the cell's data context and IsSelected follows the cell's
      // selection state.
      drawable.BindDataContext<ItemDrawable, BrowserTreeItem, BrowserTreeItem>(c => c.Item, m => m);
      drawable.Bind(c => c.IsSelected, args, a => a.IsSelected);
      return drawable;
    }
  }

  private class HelpTreePathItem : LibraryPathItem
  {
    /// <summary>
    /// Expansions run on the thread pool and a search and a toggle can overlap, so this lock keeps
    /// Expand calls for this row one at a time.
    /// </summary>
    private readonly object _expandLock = new object();

    public EditorLibrary Library { get; }

    /// <summary>
    /// Filter used by the last expansion; AnyEntry means unfiltered, and it drives the icon state,
    /// the menu text and filter inheritance for child rows.
    /// </summary>
    public EditorLibraryFilter LastFilter { get; private set; } = EditorLibraryFilter.AnyEntry;

    public HelpTreePathItem(EditorLibrary library, EditorLibraryPath path)
      : base(path, false)
    {
      this.Library = library;
      this.Title = path.Title;
      Icon icon;
      if (ThemeRegistry.ActiveTheme.TryGetIcon(library, path, out icon, IconStyle.Default, IconSize.Compact))
        this.Image = icon;
      this.Values = new object[2]{ this.Image, this.Title };
    }

    public void ShowExpandMessage(EditorLibraryFilter filter)
    {
      // If the library already holds an expansion of this path, the current children stay visible
      // while it is re-expanded.
      if (this.Library.IsExpanded(this.Path))
        return;
      if (filter != EditorLibraryFilter.AnyEntry)
        this.Reset(Localization.LocalizeString("Searching", 760));
      else
        this.Reset();
    }

    public async Task ExpandAsync(EditorLibraryFilter filter)
    {
      EditorLibrary el = this.Library;
      EditorLibraryPath elp = this.Path;
      // Set before the expansion completes, so the row reports the requested filter while the work
      // is still running.
      this.LastFilter = filter;
      await Task.Run(() =>
      {
        lock (this._expandLock)
          el.Expand(elp, filter);
      });
      List<BrowserTreeItem> items = new List<BrowserTreeItem>();
      // Sub-paths are listed before entries.
      foreach (EditorLibraryPath path in (IEnumerable<EditorLibraryPath>) elp.Paths)
        items.Add(new HelpTreePathItem(el, path));
      foreach (EditorLibraryEntry entry in (IEnumerable<EditorLibraryEntry>) elp.Entries)
        items.Add(new HelpTreeEntryItem(el, entry));
      if (items.Any())
      {
        this.Children.Clear();
        this.Children.AddRange(items);
      }
      else
      {
        // An empty unfiltered result leaves the existing children untouched; only a filtered
        // search shows the no-match placeholder.
        if (!(filter != EditorLibraryFilter.AnyEntry))
          return;
        this.Reset(Localization.LocalizeString("No matches found", 761));
      }
    }

    /// <summary>
    /// Clears the children, returns the row to unfiltered and has the library reduce the path.
    /// </summary>
    public void Reduce()
    {
      this.Reset();
      this.LastFilter = EditorLibraryFilter.AnyEntry;
      this.Library.Reduce(this.Path);
    }
  }

  /// <summary>
  /// Top-level row built on the library's first path; First throws for a library without paths,
  /// which the try blocks in the refresh methods log.
  /// </summary>
  private class HelpTreeLibraryItem : HelpTreePathItem
  {
    private static readonly Version s_emptyVer = new Version();

    public HelpTreeLibraryItem(EditorLibrary library)
      : base(library, library.Paths.First())
    {
      // A default Version (0.0) shows only the name; otherwise e.g. name "Lib" with version 1.2
      // becomes "Lib (1.2)".
      this.Title = library.Version == s_emptyVer ? library.Name : string.Format("{0} ({1})", library.Name, library.Version);
      Icon icon;
      // The icon is looked up with an entry that has no card and the default attribute, so the
      // theme picks the library-level icon.
      if (ThemeRegistry.ActiveTheme.TryGetIcon(library, new EditorLibraryEntry(library, (EditorLibraryCard) null, default(EditorLibraryAttribute)), out icon, IconStyle.Default, IconSize.Compact))
        this.Image = icon;
      this.Values = new object[2]{ this.Image, this.Title };
    }

    public HelpTreeLibraryItem(string title, EditorLibrary library)
      : base(library, library.Paths.First())
    {
      this.Title = title;
      Icon icon;
      if (ThemeRegistry.ActiveTheme.TryGetIcon(library, new EditorLibraryEntry(library, (EditorLibraryCard) null, default(EditorLibraryAttribute)), out icon, IconStyle.Default, IconSize.Compact))
        this.Image = icon;
      this.Values = new object[2]{ this.Image, this.Title };
    }
  }

  /// <summary>
  /// Leaf row for one library entry; it keeps the entry so the card and help link can be read
  /// later.
  /// </summary>
  private class HelpTreeEntryItem : LibraryScriptItem
  {
    public EditorLibrary Library { get; }

    public EditorLibraryEntry Entry { get; }

    public HelpTreeEntryItem(EditorLibrary library, EditorLibraryEntry entry)
      : base(entry)
    {
      this.Library = library;
      Icon icon;
      if (ThemeRegistry.ActiveTheme.TryGetIcon(library, entry, out icon, IconStyle.Default, IconSize.Compact))
        this.Image = icon;
      this.Values = new object[2]{ this.Image, this.Title };
      this.Entry = entry;
    }
  }

  /// <summary>
  /// Context menu with an "Open Help In Browser" item that stays disabled when the card has no help
  /// link; path rows also get a filter toggle at the top.
  /// </summary>
  private sealed class HelpMenu : ContextMenu
  {
    private readonly HelpTray _helpTray;
    private readonly BrowserTreeItem _treeItem;
    private readonly Uri _uri;

    private HelpMenu(HelpTray tray, BrowserTreeItem item, EditorLibraryCard card)
    {
      this._helpTray = tray;
      this._treeItem = item;
      Rhino.Runtime.Code.Display.UriSet helpUrl = card?.HelpURL;
      if (helpUrl != null && helpUrl.HasUri)
        this._uri = helpUrl.GetUri(ThemeRegistry.Appearance);
      ButtonMenuItem menuItem = new ButtonMenuItem();
      menuItem.Text = s_openInBrowserTitle;
      menuItem.Enabled = false;
      bool hasUri = this._uri != null;
      if (hasUri)
      {
        menuItem.Enabled = hasUri;
        menuItem.ToolTip = hasUri ? this._uri.ToString() : null;
        menuItem.Click += new EventHandler<EventArgs>(this.OnOpenUrl);
      }
      this.Items.Add(menuItem);
    }

    public HelpMenu(HelpTray tray, HelpTreePathItem pathItem)
      : this(tray, pathItem, pathItem.Path.Card)
    {
      bool hasFilter = pathItem.LastFilter != EditorLibraryFilter.AnyEntry;
      ButtonMenuItem menuItem = new ButtonMenuItem();
      menuItem.Text = hasFilter ? s_disableSearchFilterTitle : s_enableSearchFilterTitle;
      menuItem.ToolTip = hasFilter ? s_disableSearchFilterTooltip : s_enableSearchFilterTooltip;
      menuItem.Click += new EventHandler<EventArgs>(this.OnToggleSearchFilter);
      // Inserted at index 0 so the filter toggle comes before the browser item.
      this.Items.Insert(0, menuItem);
    }

    public HelpMenu(HelpTray tray, HelpTreeEntryItem entryItem)
      : this(tray, entryItem, entryItem.Entry.Card)
    {
    }

    private void OnToggleSearchFilter(object sender, EventArgs e)
    {
      // Uses the same toggle as clicking the row's filter icon.
      this._helpTray.FilterToggledAsync(this._treeItem);
    }

    private void OnOpenUrl(object sender, EventArgs e)
    {
      try
      {
        RCE.OpenUrl(this._uri.ToString());
      }
      catch (Exception ex)
      {
        // Failures to open the link are logged with the link rather than thrown from the menu
        // click.
        RhinoCode.Logger.Error(string.Format("Error opening url: {0} | {1}", this._uri, ex));
      }
    }
  }
}
