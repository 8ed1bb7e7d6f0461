/*
 * Shows a storage library as a tree of folders and code items, with header buttons built from five
 * command types and an optional search box. A refresh builds a new root item and expands it with a
 * filter made from the search text. It then restores the previous expand states and assigns the
 * root to the tree. Child folders and codes pass through the configured browser filters, and codes
 * must also match the current language spec. Editor state and option updates enable the tray and
 * start refreshes. Pressing on a code item and then moving the pointer starts a drag of its Uri.
 */
namespace RhinoCodeEditor.Editor.Panels.Browsers
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Threading.Tasks;
  using Eto.Drawing;
  using Eto.Forms;
  using RhinoCodeEditor.Controls;
  using RhinoCodeEditor.Editor.Commands;
  using RhinoCodeEditor.Themes;
  using Rhino.Runtime.Code;
  using Rhino.Runtime.Code.Languages;
  using Rhino.Runtime.Code.Storage;
  using Rhino.Runtime.Code.Text;
  using Rhino.UI;
  using BrowserTreeItem = BaseBrowserTreeTray.BrowserTreeItem;
  using SearchBox = RhinoCodeEditor.Controls.SearchBox;
  using Theme = RhinoCodeEditor.Themes.Theme;

  internal abstract class BaseExplorerTray<TChange, TOpen, TAdd, TRename, TRemove> :
    BaseBrowserLibraryTray<ILibrary, LibraryFilter, ILibraryPath, Template>, IOptionsControl, IStatedControl
    where TChange : BaseCommand
    where TOpen : BaseCommand
    where TAdd : BaseCommand
    where TRename : BaseCommand
    where TRemove : BaseCommand
  {
    /// <summary>
    /// Distance the pointer must move from the press point before a drag starts.
    /// </summary>
    private const int GRAB_OFFSET = 6;

    /// <summary>
    /// Starts as Any and is replaced by the editor's language spec whenever that changes;
    /// FilterCodes checks code against it.
    /// </summary>
    protected LanguageSpec m_langSpecFilter = LanguageSpec.Any;

    protected readonly TChange m_changeDirCommand;
    protected readonly TOpen m_openItemCommand;
    protected readonly TAdd m_addItemCmd;
    protected readonly TRename m_renameItemCommand;
    protected readonly TRemove m_removeItemCommand;
    protected readonly SearchBox m_searchBox = new(500d)
      { Padding = new Padding(4, 8, 4, 0), PlaceholderText = Localization.LocalizeString("Filter", 754) };
    protected readonly ControlTray m_searchTextTray = new()
    {
      TopBorderThickness = 0,
      BottomBorderThickness = 1,
      DisplayPointerCursor = false,
      Height = Theme.HeaderHeight
    };

    /// <summary>
    /// The full tray holds the change-dir, add, rename and remove buttons, and the read-only tray
    /// holds only the change-dir button. UpdateHeaderTray picks one by passing 2 when IsReadOnly is
    /// true and 1 otherwise.
    /// </summary>
    protected readonly ControlTray.Tray m_fullTray;
    protected readonly ControlTray.Tray m_readOnlyTray;

    public OptionsScope OptionsScope { get; protected set; } = OptionsScope.EditorOptions;
    /// <summary>
    /// The tray reacts to state changes, to changes in the explorer search criteria and to language
    /// spec changes.
    /// </summary>
    public StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange | StateScope.ExplorerSearchCriteriaChanged | StateScope.LanguageSpecChanged;
    public bool HasSearchTerm => !string.IsNullOrWhiteSpace(m_searchBox.Text);
    public bool IsStorageSiteMutableLibrary => m_library is IStorageSiteMutableLibrary;

    public event ExplorerTrayTermChangedHandler SearchCriteriaChanged;

    protected BaseExplorerTray(RCE rce, string header, TOpen openItemCmd, TAdd addItemCmd, TRename renameItemCmd, TRemove removeItemCmd,
      TChange changeDirCommand = null, bool showSearch = false) : base(header)
    {
      this.m_changeDirCommand = changeDirCommand;
      this.m_addItemCmd = addItemCmd;
      this.m_renameItemCommand = renameItemCmd;
      this.m_removeItemCommand = removeItemCmd;
      this.m_openItemCommand = openItemCmd;

      m_fullTray = m_header.CreateRightTray();
      m_readOnlyTray = m_header.CreateRightTray();

      if (m_changeDirCommand != null)
      {
        // Each tray gets its own button instance because one control can have only one parent.
        m_fullTray.AddToTray(m_changeDirCommand.CreateButton());
        m_readOnlyTray.AddToTray(m_changeDirCommand.CreateButton());
      }

      m_fullTray.AddToTray(m_addItemCmd.CreateButton());
      m_fullTray.AddToTray(m_renameItemCommand.CreateButton());
      m_fullTray.AddToTray(m_removeItemCommand.CreateButton());

      if (showSearch)
      {
        var traypad = new Padding(0, 0, Theme.LayoutPadding, 0);

        m_searchTextTray.LeftTrayFit = true;
        m_searchTextTray.LeftTray.AddToTray(m_searchBox, true);
        m_searchTextTray.RightTray.Padding = traypad;
        // The clear-search button comes from the editor's active command set, not from the
        // constructor arguments.
        m_searchTextTray.RightTray.AddToTray(rce.ActiveCommands.Find<ExplorerClearSearchCommand>().CreateButton());
      }

      m_treeControl.MouseDoubleClick += OnTreeDoubleClick;
      m_treeControl.MouseDown += OnMouseDownOnTree;
      m_treeControl.MouseUp += OnMouseUpOnTree;
      m_treeControl.MouseMove += OnMouseMoveOnTree;

      m_treeControl.Columns.Add(new GridColumn
      {
        DataCell = new ItemCell(),
        AutoSize = true,
        Resizable = false,
        Editable = false,
        Expand = true
      });

      // Without showSearch the container content is left as it is, so the search tray is never
      // placed in the layout.
      if (showSearch)
      {
        m_container.Content = new TableLayout { Rows = { m_searchTextTray, m_treeControl } };
      }

      ShowExpanded = false;

      // The handler is subscribed only after the layout is built.
      m_searchBox.TextChanged += OnSearchTermChanged;

      // Chooses the header tray for whatever library state exists at construction.
      OnLibrarySet();
    }

    public void FocusSearchBox() => m_searchBox.Focus();

    public virtual IEnumerable<Template> QueryTemplates()
    {
      // A null library or a null code list gives an empty sequence, so the result can be empty but
      // is never null.
      var codes = Library?.GetCodes()?.OfType<Template>() ?? Enumerable.Empty<Template>();
      return FilterCodes(codes).OfType<Template>();
    }

    protected override void BeginRefresh()
    {
      // SetInputBoxStates reads m_treeControl.Enabled, so the search box is also disabled for the
      // duration of the refresh.
      m_treeControl.Enabled = false;
      SetInputBoxStates();
      base.BeginRefresh();
    }

    protected override void EndRefresh()
    {
      base.EndRefresh();
      m_treeControl.Enabled = true;
      // Enabled is restored before the input states are recomputed, so the search box can become
      // active again.
      SetInputBoxStates();
    }

    protected override async Task<Result> RefreshAsync()
    {
      var res = Result.Ok;

      if (m_library is not null)
      {
        BeginRefresh();

        var filter = GetLibraryFilter();
        // The expand states are read from the old root before it is replaced; on the first refresh
        // this is null.
        var expandStates = m_root?.GetExpandStates();

        m_root = new LibraryRootItem(m_library);
        res = await ExpandItemAsync(m_root, filter);
        // On failure the tree's DataStore is not replaced, but EndRefresh still runs and
        // re-enables the controls.
        if (res.Success)
        {
          await SetExpandStatesAsync(expandStates, m_root, filter);
          m_treeControl.DataStore = m_root;
        }

        EndRefresh();
      }
      else
      {
        ClearTree();
      }

      return res;
    }

    protected override Task<Result> ExpandItemAsync(LibraryPathItem item, LibraryFilter filter)
    {
      // Clearing first means that expanding an item again rebuilds its children and does not
      // duplicate them.
      item.Children.Clear();

      try
      {
        // The folder is listed again with the tray's filter (the search term), then traversed.
        (m_library as IFastLibrary)?.Expand(item.Path, filter);
        var folder = m_library.Traverse(item.Path);

        foreach (var path in FilterPaths(folder.GetPaths()))
        {
          var pathItem = new ExplorerPathItem(m_library, path);
          item.Children.Add(pathItem);
        }

        // Folders are added before codes, so in each folder the subfolders are listed above the
        // scripts.
        foreach (var code in FilterCodes(folder.GetCodes()))
        {
          var codeItem = new ExplorerCodeItem(code);
          item.Children.Add(codeItem);
        }

        return Task.FromResult(Result.Ok);
      }
      catch (Exception ex)
      {
        // The error is logged and returned as a failed Result instead of being thrown; children
        // added before the failure remain.
        RhinoCode.Logger.Error($"Error refreshing library item: {item} | {ex}");
        return Task.FromResult(Result.Fail(ex.Message, ex));
      }
    }

    protected override LibraryFilter GetLibraryFilter()
    {
      // When no criteria can be built from the current options and search text, nothing is
      // filtered out.
      if (TryGetCriteria(out var criteria))
      {
        return new LibraryFilter(criteria);
      }

      return LibraryFilter.Any;
    }

    protected override void OnLibrarySet()
    {
      base.OnLibrarySet();

      // Same tray choice as UpdateHeaderTray, applied whenever a library is assigned.
      m_header.SetRightTray(IsReadOnly ? 2 : 1);
    }

    protected virtual IEnumerable<ILibraryPath> FilterPaths(IEnumerable<ILibraryPath> paths)
    {
      // Each path goes through the filters in order. The first Include returns the filter's
      // replacement path and the first Exclude drops the path. Default and Processed move on to
      // the next filter. A path that no filter decides is kept. Dropped paths become null, OfType
      // removes them, and the rest are sorted by URI endpoint.
      return paths.
        Select(p =>
        {
          foreach (var filter in m_filters)
          {
            var action = filter.TryInspectPath(p, out var newPath);
            switch (action)
            {
              case BrowserFilterAction.Include: return newPath; // Don't process other filters
              case BrowserFilterAction.Exclude: return null;    // Don't process other filters
              case BrowserFilterAction.Default:
              case BrowserFilterAction.Processed:
              default:
                break;
            }
          }

          return p;
        }).
        OfType<ILibraryPath>().
        OrderBy(p => p, new LibraryPathSorterByUriEndpoint());
    }

    protected virtual IEnumerable<ICode> FilterCodes(IEnumerable<ICode> codes)
    {
      // Uses the same first-decision-wins filter pass as FilterPaths, followed by a language
      // check, and orders the result by Title.
      return codes.
        Select(c =>
        {
          foreach (var filter in m_filters)
          {
            var action = filter.TryInspectCode(c, out var newCode);
            switch (action)
            {
              case BrowserFilterAction.Include: return newCode; // Don't process other filters
              case BrowserFilterAction.Exclude: return null;    // Don't process other filters
              case BrowserFilterAction.Default:
              case BrowserFilterAction.Processed:
              default:
                break;
            }
          }

          // A code with no specific language is kept only when it has a Uri and some project
          // server handles that Uri.
          if (c.LanguageSpec == LanguageSpec.Any)
          {
            var uri = c.Uri;
            return uri is not null && RhinoCode.ProjectServers.HasServerFor(uri) ? c : null;
          }

          return m_langSpecFilter.Matches(c.LanguageSpec) ? c : null;
        }).
        OfType<ICode>().
        OrderBy(c => c.Title);
    }

    public override void UpdateStyle(RCE rce)
    {
      base.UpdateStyle(rce);

      // Cell drawables share theme data, which is refreshed once here for all of them.
      LibraryItemDrawable<BrowserTreeItem>.UpdateTheme();

      m_searchTextTray.UpdateTheme();
      MatchTrayColors();
    }

    public virtual void UpdateOptions(RCE rce)
    {
      UpdateFilters(rce.ActiveOptions.BrowserFilters);
      // The refresh is not awaited, so the new filters take effect asynchronously.
      _ = RefreshAsync();
    }

    public virtual void UpdateState(RCE rce)
    {
      var state = rce.ActiveState;
      var change = state.CurrentChange;

      // The tray is usable only in these editor states; every other state disables it.
      switch (state.CurrentState)
      {
        case EditorState.EmptyDocuments:
        case EditorState.Unsaved:
        case EditorState.Saved:
        case EditorState.CanRun:
        case EditorState.CanPause:
          Enabled = true;
          break;
        default:
          Enabled = false;
          break;
      }

      // Enabled has just changed, so the search box state and tray color are recomputed.
      SetInputBoxStates();

      // A language change refreshes the tree only when a library is loaded, because FilterCodes
      // depends on m_langSpecFilter.
      if (change.LanguageSpecChanged)
      {
        m_langSpecFilter = state.LanguageSpec;

        if (HasLibrary)
        {
          _ = RefreshAsync();
        }
      }
    }

    private void MatchTrayColors()
    {
      // The right tray is colored to match the search box's current enabled state.
      var enabled = m_searchBox.Enabled;
      var theme = ThemeRegistry.ActiveTheme;
      m_searchTextTray.RightTray.BackgroundColor = enabled
        ? theme.ActiveEntryFieldColor
        : theme.EntryFieldColor;
    }

    /// <summary>
    /// Set only when the primary button is pressed on a code item. They are cleared on release, on
    /// the next press, or once a drag has started.
    /// </summary>
    private PointF? _grabbedPosition;
    private ExplorerCodeItem _grabbedItem;

    private void OnMouseDownOnTree(object sender, MouseEventArgs args)
    {
      // Reset on every press so that a press on a folder or with another button leaves no stale
      // grab.
      _grabbedPosition = null;
      _grabbedItem = null;

      if (args.Buttons == MouseButtons.Primary)
      {
        var cell = m_treeControl.GetCellAt(args.Location);
        if (cell.Item is ExplorerCodeItem item)
        {
          _grabbedPosition = args.Location;
          _grabbedItem = item;
        }
      }
    }

    private void OnMouseUpOnTree(object sender, MouseEventArgs e)
    {
      _grabbedPosition = null;
      _grabbedItem = null;
    }

    private void OnMouseMoveOnTree(object sender, MouseEventArgs args)
    {
      base.OnMouseMove(args);

      var cell = m_treeControl.GetCellAt(args.Location);
      var item = cell.Item as BrowserTreeItem;
      if (item is not null && item.Uri is not null)
      {
        if (item.Uri.IsAbsoluteUri)
        {
          SetTooltip(item.Uri);
        }
        else
        {
          // A relative item Uri is resolved against the library Base so the tooltip shows a full
          // location.
          SetTooltip(new Uri(m_library.Base, item.Uri));
        }
      }

      // Example: after a press at (10,10), a move to (13,14) is at distance 5, which is below 6,
      // so nothing happens. A move to (10,16) is at distance 6 and starts the drag.
      if (!_grabbedPosition.HasValue ||
        _grabbedPosition.Value.Distance(args.Location) < GRAB_OFFSET)
      {
        return;
      }

      var uri = _grabbedItem.Code.Uri;
      if (uri is not null)
      {
        // Text carries the open command's ID together with the code Uri for the drop target.
        var dragData = new DataObject
        {
          Uris = [uri],
          Text = m_openItemCommand.ID
        };

        m_treeControl.DoDragDrop(dragData, DragEffects.Move);
      }

      // Clearing the grab means one press starts at most one drag.
      _grabbedPosition = null;
      _grabbedItem = null;
    }

    public bool Explore(ILibrary library = null)
    {
      // Passing the library that is already shown changes nothing and returns false.
      if (HasLibrary && Library == library)
      {
        return false;
      }

      bool didWork = false;

      // DropLibrary, as shown, always returns true, so this branch always runs.
      if (DropLibrary(Library))
      {
        AdoptLibrary(library);
        Library = library;
        OnSelectionChanged();
        UpdateHeaderTray();
        didWork = true;
      }

      return didWork;
    }

    protected bool Explore(RCE rce, Uri directory)
    {
      // A null directory unloads the current library and counts as work done.
      if (directory is null)
      {
        DropLibrary(Library);
        Library = null;
        OnSelectionChanged();
        UpdateHeaderTray();
        return true;
      }

      // The directory is converted to its directory form before comparison, so a missing trailing
      // separator still matches the current Base.
      if (HasLibrary && Library.Base.Equals(directory.ToDirectoryUri()))
      {
        return false;
      }

      bool didWork = false;

      // Only the first storage site for the Uri is used. The directory must exist on that site
      // before the old library is dropped.
      var site = RhinoCode.StorageSites.OfUri(directory).FirstOrDefault();
      if (site is not null && site.Exists(directory) && DropLibrary(Library))
      {
        try
        {
          var lib = CreateLibrary(site, directory, LanguageSpec.Any);
          AdoptLibrary(lib);
          Library = lib;
          OnSelectionChanged();
          UpdateHeaderTray();
          didWork = true;
        }
        catch (Exception ex)
        {
          // A failure while creating the library is logged, the user is notified, and false is
          // returned.
          RhinoCode.Logger.Error($"Error listing templates directory entries | {ex}");
          rce.NotifyError("Error exploring directory");
        }
      }

      return didWork;
    }

    protected abstract ILibrary CreateLibrary(IStorageSite site, Uri directory, LanguageSpec languageSpec);

    protected static bool AdoptLibrary(ILibrary library)
    {
      if (library is null)
      {
        return false;
      }

      // Turns event raising on for the library that is being shown.
      library.Events = true;
      return true;
    }

    protected static bool DropLibrary(ILibrary library)
    {
      if (library is null)
      {
        return true;
      }

      // Turns event raising off on the library that is being replaced; a null library counts as
      // dropped.
      library.Events = false;
      return true;
    }

    protected void UpdateHeaderTray()
    {
      m_header.SetRightTray(IsReadOnly ? 2 : 1);
    }

    protected void OnSearchTermChanged(object sender, EventArgs e)
    {
      // The event is raised only when criteria can be built from the stored options and the
      // current text.
      if (TryGetCriteria(out var criteria))
      {
        SearchCriteriaChanged?.Invoke(criteria);
      }
    }

    protected void SetInputBoxStates()
    {
      // The search box is usable only when a library is loaded, the tray is enabled and no refresh
      // is running.
      m_searchBox.Enabled = HasLibrary && Enabled && m_treeControl.Enabled;
      MatchTrayColors();
    }

    protected void SetInputBoxContents(ExplorerTrayCriteria criteria)
    {
      // The handler is detached while the text is set from code, so restoring criteria does not
      // raise SearchCriteriaChanged again.
      m_searchBox.TextChanged -= OnSearchTermChanged;

      m_searchBox.AllowTextChanged = false;
      m_searchBox.ShowError(false);
      m_searchBox.Text = criteria.SearchTerm;
      m_searchBox.AllowTextChanged = true;

      m_searchBox.TextChanged += OnSearchTermChanged;
    }

    /// <summary>
    /// Holds the criteria without a search term; TryGetCriteria adds the live search text when it
    /// is needed.
    /// </summary>
    ExplorerTrayCriteria m_criteriaOptions = ExplorerTrayCriteria.None;
    protected void SetCriteriaOptions(ExplorerTrayCriteria criteria)
    {
      // If the search term cannot be stripped, the previous options are kept.
      if (criteria.TryWithNoSearch(out var cri))
      {
        m_criteriaOptions = cri;
      }
    }

    private bool TryGetCriteria(out ExplorerTrayCriteria criteria)
    {
      return m_criteriaOptions.TryWithSearch(m_searchBox.Text, out criteria);
    }

    protected void OnTreeDoubleClick(object sender, MouseEventArgs e) => m_openItemCommand.Execute();

    protected override void OnShown(EventArgs e)
    {
      base.OnShown(e);

      // The header tray and colors are set again when the tray is first displayed.
      UpdateHeaderTray();
      MatchTrayColors();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Detaches every handler the constructor attached.
        m_searchBox.TextChanged -= OnSearchTermChanged;

        m_treeControl.MouseDoubleClick -= OnTreeDoubleClick;
        m_treeControl.MouseDown -= OnMouseDownOnTree;
        m_treeControl.MouseUp -= OnMouseUpOnTree;
        m_treeControl.MouseMove -= OnMouseMoveOnTree;
      }

      base.Dispose(disposing);
    }

    #nullable disable

    private sealed class ItemCell : BaseCustomCell
    {
      protected override Control OnCreateCell(CellEventArgs args)
      {
        base.OnCreateCell(args);

        var drawable = new LibraryItemDrawable<BrowserTreeItem>();
        // Binds the drawable to the row's tree item and to the cell's selection state, both
        // one-way.
        drawable.BindDataContext(c => c.Item, (BrowserTreeItem m) => m, DualBindingMode.OneWay);
        drawable.Bind(c => c.IsSelected, args, a => a.IsSelected, DualBindingMode.OneWay);

        return drawable;
      }
    }

    protected class ExplorerPathItem : LibraryPathItem
    {
      public ExplorerPathItem(ILibrary library, ILibraryPath path)
        : base(path, false)
      {
        // A folder that contains a .git directory gets the git folder icon when the theme has one.
        // Otherwise the theme's icon for the library path is used, if there is one.
        if (IsGitRepo(library, path) &&
          ThemeRegistry.ActiveTheme.TryGetIcon("editor.browsers.folder.git", out var icon))
        {
          Image = icon;
        }
        else if (ThemeRegistry.ActiveTheme.TryGetIcon(library, path, out icon))
        {
          Image = icon;
        }

        // The row values are set after the icon choice so that the chosen image is displayed.
        Values = [Image, Title];
      }

      bool IsGitRepo(ILibrary library, ILibraryPath path)
      {
        // This only applies when the path resolves to an absolute file Uri; other storage schemes
        // never count as repositories.
        return path.TryToAbsolute(library, out var uri) &&
          uri.IsFile &&
          Directory.Exists(System.IO.Path.Combine(uri.ToPath(), ".git"));
      }
    }

    protected class ExplorerCodeItem : LibraryScriptItem
    {
      public ExplorerCodeItem(ICode code) : base(code)
      {
        Values = [Image, Title];
      }

      public DataObject CreateDataObject()
      {
        var dataObject = new DataObject();
        // A code without a Uri gives an empty data object.
        if (Code.Uri is not null) dataObject.Uris = [Code.Uri];
        return dataObject;
      }
    }
  }
}
