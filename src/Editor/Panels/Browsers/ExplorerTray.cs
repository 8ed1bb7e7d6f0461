/*
 * A file-explorer tray shows the scripts of a storage directory in a tree, with a library that the
 * storage site queries directly. UpdateState re-explores when the browser directory changes, and
 * re-applies search criteria before refreshing when those change. Right-clicks build an
 * ExploreMenu whose layout depends on whether a folder or a script was clicked. Add, rename and
 * remove entries appear only for libraries that implement IStorageSiteMutableLibrary. PromptFiles
 * turns the filtered codes into open commands and shows them in a searchable prompt.
 */
using RhinoCodeEditor.Menus;
namespace RhinoCodeEditor.Editor.Panels.Browsers;

using Commands;
using Dialogs;
using Menus;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Languages;

using Eto.Forms;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

/// <summary>
/// Create a new explorer tree explorer.
/// </summary>
sealed class ExplorerTray :
BaseExplorerTray<
ExplorerChangeDirectoryCommand,
ExplorerOpenItemCommand,
ExplorerAddItemCommand,
ExplorerRenameItemCommand,
ExplorerRemoveItemCommand>
{
  /// <summary>
  /// Create a new explorer tree explorer.
  /// </summary>
  /// 
  /// <param name="rce"></param>
  /// <param name="allowDirChange"></param>
  public ExplorerTray(RCE rce, bool allowDirChange) : base(rce,
    Rhino.UI.Localization.LocalizeString("Explorer", 384),
    rce.ActiveCommands.Find<ExplorerOpenItemCommand>(),
    rce.ActiveCommands.Find<ExplorerAddItemCommand>(),
    rce.ActiveCommands.Find<ExplorerRenameItemCommand>(),
    rce.ActiveCommands.Find<ExplorerRemoveItemCommand>(),
    allowDirChange ? rce.ActiveCommands.Find<ExplorerChangeDirectoryCommand>() : null,
    true)
  {
    // Adds active-code changes and browser-directory changes to whatever scope the base
    // constructor set, keeping the base's own flags.
    this.StateScope |= StateScope.ActiveCodeChange | StateScope.BrowserDirectoryChanged;
  }

  /// <inheritdoc />
  public override BrowsersTray TrayType => BrowsersTray.Explorer;

  /// <summary>
  /// Prompt all the files in the current directory.
  /// </summary>
  /// 
  /// <param name="rce"></param>
  public void PromptFiles(RCE rce)
  {
    // One open command is built per code that passes the tray's current filter, each tied to the
    // library's base URI.
    var commands = new List<CodeOpenTargetCodeCommand>();
    foreach (var code in FilterCodes(m_library.GetCodes()))
    {
      // open commands are attached to the RCE later
      var openCmd = new CodeOpenTargetCodeCommand(m_library.Base, code);
      commands.Add(openCmd);
    }
    // Each command is attached to the active command set before the prompt that lists them is
    // created.
    foreach (var command in commands)
      rce.ActiveCommands.Attach(command);
    // HideOnClose lets closing the prompt hide the dialog instead of disposing it.
    var dlg = new EditorCommandPrompt<CodeOpenTargetCodeCommand>(rce, commands)
    { HideOnClose = true };
    // The prompt starts with empty input, listing every gathered command.
    dlg.Show(string.Empty);
  }

  /// <summary>
  /// Opens the folder menu for a path, which has no Open entry.
  /// </summary>
  public static void ShowExploreMenu(ICommands cmds, ILibrary library, ILibraryPath path)
    => new ExploreMenu(library, path,
      cmds.Find<ExplorerAddItemCommand>(),
      cmds.Find<ExplorerRenameItemCommand>(),
      cmds.Find<ExplorerRemoveItemCommand>()).Show();

  /// <summary>
  /// Opens the script menu for one code, which adds Open, Rename and Remove entries for that code.
  /// </summary>
  public static void ShowExploreMenu(ICommands cmds, ILibrary library,
    ILibraryPath path, ICode code)
    => new ExploreMenu(library, path,
      cmds.Find<ExplorerOpenItemCommand>(),
      cmds.Find<ExplorerAddItemCommand>(),
      cmds.Find<ExplorerRenameItemCommand>(),
      cmds.Find<ExplorerRemoveItemCommand>(), code).Show();

  #region ExploreMenu
  /// <summary>
  /// A context menu for a folder or a script; each constructor builds its items once and then
  /// applies the theme. The command fields are read by click handlers later. _openCmd is set only
  /// by the code constructor, and only BuildCodeMenu uses it.
  /// </summary>
  sealed class ExploreMenu : CommandContextMenu
  {
    private readonly ILibrary _library;
    private readonly ExplorerAddItemCommand _addCmd;
    private readonly ExplorerRenameItemCommand _renameCmd;
    private readonly ExplorerRemoveItemCommand _removeCmd;
    private readonly ExplorerOpenItemCommand _openCmd;

    public ExploreMenu(ILibrary library, ILibraryPath path,
      ExplorerAddItemCommand addCmd, ExplorerRenameItemCommand renameCmd,
      ExplorerRemoveItemCommand removeCmd)
    {
      _library = library;
      _addCmd = addCmd;
      _renameCmd = renameCmd;
      _removeCmd = removeCmd;

      BuildPathMenu(path);

      UpdateTheme();
    }

    public ExploreMenu(ILibrary library, ILibraryPath path,
      ExplorerOpenItemCommand openCmd,
      ExplorerAddItemCommand addCmd, ExplorerRenameItemCommand renameCmd,
      ExplorerRemoveItemCommand removeCmd, ICode code)
    {
      _library = library;
      _openCmd = openCmd;
      _addCmd = addCmd;
      _renameCmd = renameCmd;
      _removeCmd = removeCmd;

      BuildCodeMenu(path, code);

      UpdateTheme();
    }

    private void BuildPathMenu(ILibraryPath path)
    {
      // Read-only libraries get no Add entries, so their folder menu has only copy and reveal.
      if (_library is IStorageSiteMutableLibrary)
      {
        BuildAddScriptMenus(path);
      }

      var copyMenu = BuildCopyMenu();
      var revealMenu = BuildRevealMenu();

      Items.Add(new SeparatorMenuItem());
      Items.Add(copyMenu);
      Items.Add(revealMenu);

      copyMenu.Click += (s, e) => RCE.CopyPath(path.Uri);
      revealMenu.Click += (s, e) =>
      {
        var uri = path.Uri;
        // A relative path URI is resolved against the library base before the file browser opens
        // it; the copy entry copies path.Uri unchanged.
        if (!path.Uri.IsAbsoluteUri)
          uri = new Uri(_library.Base, path.Uri);
        RCE.OpenFileBrowser(uri);
      };
    }

    /// <summary>
    /// Open, Copy and Reveal are always added. Rename, Remove and the Add submenu are added only
    /// for mutable libraries. This also keeps the `as` casts in those handlers from passing null.
    /// </summary>
    private void BuildCodeMenu(ILibraryPath path, ICode code)
    {
      var open = new CommandMenuItem(_openCmd.IconId)
      {
        Text = Rhino.UI.Localization.LocalizeString("Open Script", 564),
        ToolTip = Rhino.UI.Localization.LocalizeString("Open selected script in editor", 565)
      };

      var rename = new CommandMenuItem(_renameCmd.IconId)
      {
        Text = Rhino.UI.Localization.LocalizeString("Rename Script", 566),
        ToolTip = Rhino.UI.Localization.LocalizeString("Rename selected script", 567)
      };

      var remove = new CommandMenuItem(_removeCmd.IconId)
      {
        Text = Rhino.UI.Localization.LocalizeString("Remove Script", 568),
        ToolTip = Rhino.UI.Localization.LocalizeString("Remove selected script", 569),
      };

      var copy = BuildCopyMenu();
      var reveal = BuildRevealMenu();

      Items.Add(open);

      if (_library is IStorageSiteMutableLibrary)
      {
        Items.Add(rename);
        Items.Add(remove);
        Items.Add(new SeparatorMenuItem());

        BuildAddScriptMenus(path);
      }

      Items.Add(new SeparatorMenuItem());
      Items.Add(copy);
      Items.Add(reveal);

      open.Click += (s, e) => _openCmd.Execute(
        new CodeOpenArgs(code, true));
      rename.Click += (s, e) => _renameCmd.Execute(
        new ExplorerItemCommandArgs(_library as IStorageSiteMutableLibrary, code));
      remove.Click += (s, e) => _removeCmd.Execute(
        new ExplorerItemCommandArgs(_library as IStorageSiteMutableLibrary, code));
      copy.Click += (s, e) => RCE.CopyCodePath(code);
      reveal.Click += (s, e) => RCE.OpenFileBrowser(code);
    }

    private void BuildAddScriptMenus(ILibraryPath path)
    {
      Items.Add(new SeparatorMenuItem());

      // Offers one entry per editable language that passes the library's language spec; choosing
      // one runs the add command with the clicked folder as target.
      BuildLanguageMenu(this, RCE.EditableLanguages.WherePasses(_library.LanguageSpec),
        language => _addCmd.Execute(new ExplorerAddItemCommandArgs(
          _library as IStorageSiteMutableLibrary, path, language)),
        Rhino.UI.Localization.LocalizeString("Add {0} Script", 570));
    }
  }
  #endregion

  /// <inheritdoc />
  public override void UpdateState(RCE rce)
  {
    // The base update runs first, and then the explorer-specific directory and search handling
    // follows.
    base.UpdateState(rce);

    var state = rce.ActiveState;
    // dir is the explicit ExplorerDirectory if set. Otherwise it is the parent folder of the
    // active code's storage URI. For example, active code stored at /scripts/a.py gives /scripts.
    // It is null when neither is available.
    var stateChange = state.CurrentChange;

    // Get the contextual directory of the active code if applicable
    var dir = state.ExplorerDirectory ?? (state.ActiveCode?.Code is Rhino.Runtime.Code.Code code && code.HasStorage ?
      code.Storage.Uri?.GetParentUri() : null);

    // user opened directory
    if (state.CurrentChange.BrowserDirectoryChanged)
      Explore(rce, dir);

    // criteria regex or options has changed
    if (stateChange.ExplorerSearchCriteriaChanged)
    {
      // New criteria are pushed into both the options and the search box text. The refresh is
      // started and not awaited.
      SetCriteriaOptions(state.ActiveExplorerSearchCriteria);
      SetInputBoxContents(state.ActiveExplorerSearchCriteria);
      _ = RefreshAsync();
    }
  }

  /// <summary>
  /// A library for the directory is obtained from the storage site's QueryFast for the given
  /// language spec.
  /// </summary>
  protected override Rhino.Runtime.Code.ILibrary CreateLibrary(IStorageSite site, Uri directory, LanguageSpec languageSpec)
    => site.QueryFast(directory, languageSpec);

  protected override void OnItemContextMenu(BrowserTreeItem item)
  {
    base.OnItemContextMenu(item);

    // Folder items always get the folder menu. Code items get the script menu only when their URI
    // is absolute. Any other item gets only what the base shows.
    if (item is not ExplorerPathItem path)
    {
      if (item is not ExplorerCodeItem executable)
        return;

      if (executable.Code.Uri is not null &&
        executable.Code.Uri.IsAbsoluteUri)
      {
        // First throws if the library returns no paths. A parent folder item replaces this
        // default, so Add targets the folder containing the script.
        var startPath = Library.GetPaths().First();
        if (item.Parent is ExplorerPathItem pathItem)
          startPath = pathItem.Path;

        var cm = new ExploreMenu(Library, startPath,
          m_openItemCommand, m_addItemCmd,
          m_renameItemCommand, m_removeItemCommand, executable.Code);
        cm.Show();
      }
    }
    else
    {
      var cm = new ExploreMenu(Library, path.Path,
          m_addItemCmd,
          m_renameItemCommand, m_removeItemCommand);
      cm.Show();
    }
  }

  protected override async Task<Rhino.Runtime.Code.Result> RefreshAsync()
  {
    // Search-box focus is recorded before the await and restored afterwards, so typing in it keeps
    // focus across a refresh.
    bool hasFocus = m_searchBox.HasFocus;
    var res = await base.RefreshAsync();
    if (hasFocus)
      m_searchBox.Focus();

    return res;
  }
}
