/*
 * Shows text-search results as a tree with one node per script that has matches and one child per
 * match, under a search box and a replace box. Typing raises SearchCriteriaChanged or
 * SearchReplaceCriteriaChanged with criteria built from the box texts and the stored option flags.
 * The editor state then comes back through UpdateState, which enables the boxes, copies the
 * criteria into them and reruns the search. Refreshes after text edits wait 250 ms, and each new
 * one cancels the one still waiting, unless FastRefreshNext asks for an immediate full pass.
 * Rebuilding a script's node keeps the selected match by its index, so F3 and SelectNext can keep
 * cycling through matches.
 */
using RhinoCodeEditor.Editor.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Text;
using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Editor.QuickAccess;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Editor.Panels.Browsers;

internal sealed class SearchTray : BaseBrowserTreeTray, IStatedControl
{
  #region Members
  /// <summary>
  /// Source for the refresh that is waiting out its delay; TriggerRefresh replaces it under
  /// _refreshLock, and Dispose cancels it.
  /// </summary>
  CancellationTokenSource _refreshToken;

  public SearchMatchItem SelectedItem =>
    m_treeControl.SelectedItem as SearchMatchItem;

  /// <summary>
  /// When true, the next text-change refresh skips the delay and searches every script;
  /// TriggerRefreshAsyncOrFast resets it after that one use.
  /// </summary>
  public bool FastRefreshNext { get; set; }

  private readonly RhinoCodeEditor.Controls.SearchBox _searchBox;
  private readonly ControlTray _searchTextTray;
  private readonly ControlTray _replaceTextTray;
  private readonly FlatTextBox _replaceBox;
  private readonly BrowserTreeItem _root;
  private readonly object _refreshLock;
  /// <summary>
  /// Criteria from the editor state as returned by TryWithNoSearchReplace; TryGetCriteria adds the
  /// current box texts to it to build new criteria.
  /// </summary>
  private SearchTrayCriteria _criteriaOptions;

  StateScope IStatedControl.StateScope { get; } = StateScope.AnyState;
  #endregion

  /// <summary>
  /// Builds a search row with toggle and clear buttons and a replace row with replace buttons,
  /// above a single-column tree bound to _root.
  /// </summary>
  public SearchTray(RCE rce) : base(Rhino.UI.Localization.LocalizeString("Search", 385))
  {
    _refreshLock = new object();
    _root = new BrowserTreeItem();
    _criteriaOptions = SearchTrayCriteria.None;

    var commands = rce.ActiveCommands;
    var traypad = new Padding(0, 0, Theme.LayoutPadding, 0);

    _searchBox = new RhinoCodeEditor.Controls.SearchBox();
    _searchTextTray = new ControlTray { LeftTrayFit = true };
    _searchTextTray.LeftTray.AddToTray(_searchBox, true);
    _searchTextTray.RightTray.Padding = traypad;
    _searchTextTray.RightTray.AddToTray(commands.Find<SearchToggleMatchCaseCommand>().CreateButton());
    _searchTextTray.RightTray.AddToTray(commands.Find<SearchToggleWholeCommand>().CreateButton());
    _searchTextTray.RightTray.AddToTray(commands.Find<SearchToggleRegexCommand>().CreateButton());
    _searchTextTray.RightTray.AddToTray(commands.Find<SearchToggleActiveOnlyCommand>().CreateButton());
    _searchTextTray.RightTray.AddToTray(commands.Find<SearchClearCommand>().CreateButton());

    _replaceBox = new FlatTextBox { PlaceholderText = Rhino.UI.Localization.LocalizeString("Replace", 0) };
    _replaceTextTray = new ControlTray { LeftTrayFit = true };
    _replaceTextTray.LeftTray.AddToTray(_replaceBox, true);
    _replaceTextTray.RightTray.Padding = traypad;
    _replaceTextTray.RightTray.AddToTray(commands.Find<ReplaceNextCommand>().CreateButton());
    _replaceTextTray.RightTray.AddToTray(commands.Find<ReplaceAllCommand>().CreateButton());

    m_treeControl.Columns.Add(new GridColumn
    {
      DataCell = new ImageTextCell(0, 1),
      Editable = false,
      Expand = true
    });
    // Every refresh edits _root.Children and then calls ReloadData, so the tree always shows
    // _root.
    m_treeControl.DataStore = _root;
    m_container.Content = new TableLayout { Rows = { _searchTextTray, _replaceTextTray, m_treeControl } };

    m_treeControl.KeyDown += OnTreeControlKeyDown;
    // The no-delay event only marks the box with an error when criteria can't be built from the
    // text; the delayed TextChanged is the one that publishes criteria.
    _searchBox.TextChangedNoDelay += OnSearchTermChangedVerify;
    _searchBox.TextChanged += OnSearchTermChanged;
    _replaceBox.TextChanged += OnReplaceTermChanged;
  }

  #region Events
  public event SearchTrayTermChangedHandler SearchCriteriaChanged;

  public event SearchTrayTermChangedHandler SearchReplaceCriteriaChanged;
  #endregion

  #region Overrides
  /// <summary>
  /// Box enablement is set first for every state. Initializing and Idling empty the boxes and the
  /// tree. Otherwise a code or text change reruns the search when there is a search term and then
  /// skips the criteria sync; a criteria change copies the criteria into the options and boxes, and
  /// only a reset also searches all scripts right away.
  /// </summary>
  void IStatedControl.UpdateState(RCE rce)
  {
    IState state = rce.ActiveState;
    IStateChange change = state.CurrentChange;

    SetInputBoxStates(rce);

    switch (state.CurrentState)
    {
    case EditorState.Initializing:
    case EditorState.Idling:
      {
        SetInputBoxContents(SearchTrayCriteria.None);
        ClearContents();
      }
      break;

    default:
      {
        if (change.ActiveCodeChanged || change.Code.TextChanged)
        {
          if (state.ActiveSearchCriteria.HasSearchTerm)
          {
            // Switching the active script passes Guid.Empty so every script is searched; a text
            // edit passes the edited code's id so only that script's node is rebuilt.
            _ = TriggerRefreshAsyncOrFast(rce, change.ActiveCodeChanged ? Guid.Empty : change.Code.Id);
            // Leaves the switch, so a criteria change in the same update is not applied here.
            break;
          }
        }

        if (change.SearchCriteriaChanged)
        {
          SearchTrayCriteria criteria = state.ActiveSearchCriteria;
          SetCriteriaOptions(criteria);
          SetInputBoxContents(criteria);
          if (change.SearchCriteriaReset)
            Refresh(rce);
        }
      }
      break;
    }
  }

  public override void UpdateStyle(RCE rce)
  {
    base.UpdateStyle(rce);

    _searchBox.UpdateTheme();
    _searchTextTray.UpdateTheme();
    _replaceTextTray.UpdateTheme();
    MatchTrayColors();
  }

  protected override void OnShown(EventArgs e)
  {
    base.OnShown(e);
    MatchTrayColors();
  }

  /// <summary>
  /// The right trays take the active entry color only while the search box is enabled, so the
  /// buttons match the box's look.
  /// </summary>
  private void MatchTrayColors()
  {
    bool canSearch = _searchBox.Enabled;
    Theme theme = ThemeRegistry.ActiveTheme;
    _searchTextTray.RightTray.BackgroundColor = canSearch ? theme.ActiveEntryFieldColor : theme.EntryFieldColor;
    _replaceTextTray.RightTray.BackgroundColor = canSearch ? theme.ActiveEntryFieldColor : theme.EntryFieldColor;
  }

  public override BrowsersTray TrayType => BrowsersTray.Search;

  protected override void ClearContents()
  {
    _root.Children.Clear();
    m_treeControl.ReloadData();
  }

  private async Task TriggerRefreshAsyncOrFast(RCE rce, Guid id)
  {
    if (FastRefreshNext)
    {
      // A replace may have edited several scripts in one batched change that names only the
      // last one, so the whole tray is searched again.
      Refresh(rce);
      FastRefreshNext = false;
    }
    else
    {
      await TriggerRefresh(rce, id);
    }
  }

  /// <summary>
  /// Cancels and disposes the previous source only if it is not already cancelled, then creates a
  /// new one, all under the lock.
  /// </summary>
  private Task TriggerRefresh(RCE rce, Guid id)
  {
    lock (_refreshLock)
    {
      if (_refreshToken is not null && !_refreshToken.IsCancellationRequested)
      {
        _refreshToken.Cancel();
        _refreshToken.Dispose();
      }

      _refreshToken = new CancellationTokenSource();
    }

    return RefreshAsync(rce, id, _refreshToken.Token);
  }

  /// <summary>
  /// The delay ignores the token, so it never throws; if a later TriggerRefresh cancels this token
  /// during the wait, this call returns without searching. With edits at 0, 100 and 200 ms, only
  /// the third call searches, at about 450 ms.
  /// </summary>
  private async Task RefreshAsync(RCE rce, Guid id, CancellationToken token)
  {
    await Task.Delay(250, CancellationToken.None);
    if (token.IsCancellationRequested) { return; }

    if (id != Guid.Empty)
    {
      Refresh(rce, id);
    }
    else
    {
      Refresh(rce);
    }
  }

  private void Refresh(RCE rce)
  {
    m_treeControl.Enabled = false;

    IState state = rce.ActiveState;

    // Criteria equal to None after both are converted to TextSearchCriteria leave nothing to
    // search, so the tree is emptied.
    if ((TextSearchCriteria)state.ActiveSearchCriteria == (TextSearchCriteria)SearchTrayCriteria.None)
    {
      ClearContents();
      return;
    }

    IStateCode active = state.ActiveCode;

    if (active is null)
      return;

    // Active-only mode first drops every other script's node, then rebuilds the active script's
    // node alone.
    if (state.ActiveSearchCriteria.IsActiveScriptOnly)
    {
      SearchMatchItem match = null;
      foreach (SearchScriptItem removedItem in _root.Children.OfType<SearchScriptItem>()
                  .Where(si => si.Id != active.Code.Id).ToArray())
      {
        _ = _root.Children.Remove(removedItem);
      }

      _ = RefreshKeepSelect(state, active.Code, out match);
      ReloadReselect(match);
    }
    else
    {
      SearchMatchItem match = null;
      // The last script that reports a kept selection wins; a script reports one only when the
      // selected match was among its children.
      foreach (IStateCode stateCode in state.Codes)
      {
        if (RefreshKeepSelect(state, stateCode.Code, out var subMatch))
          match = subMatch;
      }
      ReloadReselect(match);
    }

    m_treeControl.Enabled = true;
  }

  /// <summary>
  /// Rebuilds one script's node; an id with no code leaves the results as they are.
  /// </summary>
  private void Refresh(RCE rce, Guid id)
  {
    m_treeControl.Enabled = false;

    IState state = rce.ActiveState;
    Code code = state.FindCode(id)?.Code;
    if (code is not null)
    {
      RefreshKeepSelect(state, code, out var match);
      ReloadReselect(match);
    }

    m_treeControl.Enabled = true;
  }

  /// <summary>
  /// Reuses the script's node if present, noting the selected match's index among its children
  /// before clearing them, or adds a new expanded node. One child is added per search match. A node
  /// with no matches is removed. Returns true only when an index was found and matches remain, with
  /// the child at that index, or the first child if the list shrank.
  /// </summary>
  private bool RefreshKeepSelect(IState state, Code code, out SearchMatchItem selected)
  {
    selected = null;
    int index = -1;

    SearchTrayCriteria criteria = state.ActiveSearchCriteria;

    // The pattern declares item for both branches, so the else branch can assign the new node to
    // it.
    if (_root.Children.OfType<SearchScriptItem>().FirstOrDefault(i => i.Id == code.Id) is { } item)
    {
      if (m_treeControl.SelectedItem is SearchMatchItem existingSelect)
        index = item.Children.IndexOf(existingSelect);

      item.Children.Clear();
    }
    else
    {
      item = new SearchScriptItem(code) { Expanded = true };
      _root.Children.Add(item);
    }

    TextSearchCriteria subCriteria = criteria.ToSearchCriteria();
    foreach (TextSearchMatch textSearchMatch in code.Text.Search(subCriteria))
    {
      item.Children.Add(new SearchMatchItem(code, textSearchMatch));
    }

    if (item.Children.Any())
    {
      if (index >= 0)
      {
        // Example: the fifth match (index 4) was selected and the edit leaves three matches, so
        // index 4 is out of range and selection goes to index 0.
        index = index >= item.Children.Count ? 0 : index;
        selected = item.Children.ElementAt(index) as SearchMatchItem;
        return true;
      }
    }
    else
    {
      _ = _root.Children.Remove(item);
    }

    return false;
  }

  /// <summary>
  /// The handler is detached while setting the selection, so restoring it after a refresh doesn't
  /// run OnTreeSelectionChanged.
  /// </summary>
  private void ReloadReselect(SearchMatchItem selected)
  {
    m_treeControl.ReloadData();

    if (selected is null)
      return;

    if (m_treeControl.SelectedItem == selected)
      return;

    m_treeControl.SelectionChanged -= OnTreeSelectionChanged;
    m_treeControl.SelectedItem = selected;
    m_treeControl.SelectionChanged += OnTreeSelectionChanged;
  }

  /// <summary>
  /// Focuses the results when there are any, otherwise the search box.
  /// </summary>
  public override void Focus()
  {
    if (HasContent)
    {
      m_treeControl.Focus();
    }
    else
    {
      FocusSearchBox();
    }
  }

  public void FocusSearchBox() => _searchBox.Focus();

  public void ShowError() => _searchBox.ShowError(true);

  /// <summary>
  /// Picks a script node: the selected script node, else the parent of a selected match, else the
  /// first script node; then moves to the next match within that script only.
  /// </summary>
  public void SelectNext()
  {
    if (m_treeControl.SelectedItem is SearchScriptItem scriptItem)
    {
      SelectNext(scriptItem);
      return;
    }

    if (m_treeControl.SelectedItem is SearchMatchItem { Parent: SearchScriptItem { } parentItem })
    {
      SelectNext(parentItem);
      return;
    }

    if (_root.Children.OfType<SearchScriptItem>().FirstOrDefault() is { } firstItem)
      SelectNext(firstItem);
  }

  public void SelectNext(Guid id)
  {
    if (_root.Children.OfType<SearchScriptItem>().FirstOrDefault(s => s.Id == id) is { } sitem)
      SelectNext(sitem);
  }

  /// <summary>
  /// Selects the script's first match, by position, that lies after the given position, wrapping to
  /// its first match; nothing changes if the id has no node.
  /// </summary>
  public void SelectNext(Guid id, TextPosition position)
  {
    if (_root.Children.OfType<SearchScriptItem>().FirstOrDefault(s => s.Id == id) is { } scriptItem)
    {
      IEnumerable<SearchMatchItem> matches = scriptItem.Children.OfType<SearchMatchItem>().OrderBy(m => m.Reference.Position);

      if (matches.FirstOrDefault(mi => mi.Reference.Position > position) is { } after)
      {
        m_treeControl.SelectedItem = after;
        return;
      }

      if (matches.FirstOrDefault() is { } match)
      {
        m_treeControl.SelectedItem = match;
        return;
      }
    }
  }

  /// <summary>
  /// Starts after the selected match, or at 0 when the selection is a script node or a match under
  /// another script (IndexOf gives -1, plus 1 is 0). With three matches and index 2 selected, index
  /// becomes 3 and wraps to 0.
  /// </summary>
  private void SelectNext(SearchScriptItem sitem)
  {
    var index = 0;

    if (m_treeControl.SelectedItem is SearchMatchItem match)
    {
      index = sitem.Children.IndexOf(match) + 1;
    }

    index = index >= sitem.Children.Count ? 0 : index;
    if (sitem.Children.ElementAtOrDefault(index) is SearchMatchItem next)
      m_treeControl.SelectedItem = next;
  }

  /// <summary>
  /// Editing enables both boxes, debugging allows search but not replace, and the other listed
  /// states disable both; an unlisted state keeps the current enablement.
  /// </summary>
  private void SetInputBoxStates(RCE rce)
  {
    switch (rce.ActiveState.CurrentState)
    {
    case EditorState.Initializing:
    case EditorState.Idling:
    case EditorState.RestoringCode:
    case EditorState.PlayingCode:
    case EditorState.PlayingForeverCode:
    case EditorState.ProfilingCode:
      {
        _searchBox.Enabled = false;
        _replaceBox.Enabled = false;
      }
      break;

    case EditorState.EditingCode:
      {
        _searchBox.Enabled = true;
        _replaceBox.Enabled = true;
      }
      break;

    case EditorState.DebuggingCode:
      {
        _searchBox.Enabled = true;
        _replaceBox.Enabled = false;
      }
      break;
    }

    MatchTrayColors();
  }

  /// <summary>
  /// Handlers are detached and AllowTextChanged is off while writing, so filling the boxes from
  /// editor state raises no criteria events back to the editor. The error mark is cleared as well.
  /// </summary>
  private void SetInputBoxContents(SearchTrayCriteria criteria)
  {
    _searchBox.TextChanged -= OnSearchTermChanged;
    _searchBox.AllowTextChanged = false;
    _searchBox.ShowError(false);
    _searchBox.Text = ((TextSearchCriteria)criteria).SearchTerm;
    _searchBox.AllowTextChanged = true;
    _searchBox.TextChanged += OnSearchTermChanged;

    _replaceBox.TextChanged -= OnReplaceTermChanged;
    _replaceBox.Text = criteria.ReplaceTerm;
    _replaceBox.TextChanged += OnReplaceTermChanged;
  }

  /// <summary>
  /// The stored options change only when the conversion succeeds; otherwise the previous ones stay.
  /// </summary>
  private void SetCriteriaOptions(SearchTrayCriteria criteria)
  {
    if (criteria.TryWithNoSearchReplace(out SearchTrayCriteria newCriteria))
      _criteriaOptions = newCriteria;
  }
  #endregion

  #region Events
  private void OnSearchTermChangedVerify(object sender, EventArgs e)
  {

    _searchBox.ShowError(!TryGetCriteria(out SearchTrayCriteria _));
  }

  private void OnSearchTermChanged(object sender, EventArgs e)
  {
    if (TryGetCriteria(out SearchTrayCriteria newCriteria))
    {
      SearchCriteriaChanged?.Invoke(newCriteria);
    }
  }

  /// <summary>
  /// Raises the replace event with full criteria, which include the current search text as well.
  /// </summary>
  private void OnReplaceTermChanged(object sender, EventArgs e)
  {
    if (TryGetCriteria(out SearchTrayCriteria newCriteria))
    {
      SearchReplaceCriteriaChanged?.Invoke(newCriteria);
    }
  }

  private bool TryGetCriteria(out SearchTrayCriteria criteria) =>
    _criteriaOptions.TryWithSearchReplace(
      _searchBox.Text,
      _replaceBox.Text,
      out criteria);

  private void OnTreeControlKeyDown(object sender, KeyEventArgs e)
  {
    switch (e.Key)
    {
    // F3 in the tree steps to the next match when there are results, and marks the key handled.
    case Keys.F3:
      if (HasContent)
      {
        e.Handled = true;
        SelectNext();
      }
      break;
    }
  }
  #endregion

  #region IDisposable
  /// <summary>
  /// Detaches the handlers attached in the constructor and cancels any refresh still waiting.
  /// </summary>
  protected override void Dispose(bool disposing)
  {
    if (disposing)
    {
      m_treeControl.KeyDown -= OnTreeControlKeyDown;

      _searchBox.TextChangedNoDelay -= OnSearchTermChangedVerify;
      _searchBox.TextChanged -= OnSearchTermChanged;
      _replaceBox.TextChanged -= OnReplaceTermChanged;

      _refreshToken?.Cancel();
      _refreshToken?.Dispose();
    }

    base.Dispose(disposing);
  }
  #endregion

  #region Internal classes
  /// <summary>
  /// One node per script, found again by Id during refresh and selection; Values fill the image and
  /// text columns that ImageTextCell(0, 1) reads.
  /// </summary>
  public class SearchScriptItem : BrowserTreeItem
  {
    public Guid Id { get; }

    public SearchScriptItem(ICode code)
    {
      if (ThemeRegistry.ActiveTheme.TryGetIcon(code.LanguageSpec, out Icon icon, IconStyle.Default, IconSize.Compact))
        Image = icon;

      Id = code.Id;
      Title = code.Title;
      Expanded = true;
      Values = new object[] { Image, Title };
    }
  }

  /// <summary>
  /// Reference pairs the script's Uri with the match position, which SelectNext(Guid, TextPosition)
  /// sorts by; the shown text is the position followed by the trimmed match text.
  /// </summary>
  public class SearchMatchItem : BrowserTreeItem
  {
    public TextSearchMatch Match { get; }

    public CodeReference Reference { get; }

    public SearchMatchItem(Code code, TextSearchMatch match) : base()
    {
      Match = match;
      Reference = new CodeReference(code.Uri, match.Position);
      Values = new object[] { Image, string.Format("{0} {1}", match.Position, match.Text.Trim()) };
    }
  }
  #endregion
}
