/*
 * Provides the editor commands for the browser trays. They toggle the search and templates trays;
 * add, open, remove and rename scripts in the examples and explorer libraries; change the explorer
 * directory with undo; and toggle help search options. Each command does its work in ExecuteWith
 * and sets Enabled or Highlighted in UpdateState, mostly on top of the base class's result.
 * Commands that take typed arguments expose Execute overloads that set an explicit Arguments
 * property for a single Execute call. ExecuteWith checks those arguments in a fixed order, then
 * falls back to the tray selection. Directory changes push an
 * ExplorerChangeDirectoryCommand.Action onto rce.Actions, and its Undo and Redo replay the change
 * through the shared SwitchTo helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Exceptions;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Editor.Dialogs;
using RhinoCodeEditor.Editor.Panels;
using RhinoCodeEditor.Editor.Panels.Browsers;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Editor.Commands;

#region BrowserTray
/// <summary>
/// Toggles the search tray, then moves keyboard focus into its search box.
/// </summary>
[CommandId("editor.toggleSearchTray", Keys.None, true, true)]
sealed class ToggleSearchTrayCommand : BrowserTrayToggleCommand
{
    public ToggleSearchTrayCommand() : base(BrowsersTray.Search)
    {
        Title = Localization.LocalizeString("Toggle Search Panel", 122);
        Description = Localization.LocalizeString("Toggle search panel", 123);
    }

    public override async Task ExecuteWith(RCE rce)
    {
        // The base toggle is awaited first, so the focus call runs after the tray state has
        // changed.
        await base.ExecuteWith(rce);
        rce.Browser.Search.FocusSearchBox();
    }
}

[CommandId("editor.toggleTemplatesTray", Keys.None, true, true)]
sealed class ToggleTemplatesTrayCommand : BrowserTrayToggleCommand
{
    public ToggleTemplatesTrayCommand() : base(BrowsersTray.Templates)
    {
        Title = Localization.LocalizeString("Toggle Templates Panel", 124);
        Description = Localization.LocalizeString("Toggle templates panel", 125);
    }
}
#endregion BrowserTray

#region BrowserExamples
/// <summary>
/// Adds a new script to the examples library through the add menu. It is enabled only when that
/// library is mutable and writable.
/// </summary>
[CommandId("editor.examplesAddItem", Keys.None, true, false)]
sealed class ExamplesAddItemCommand : WithExplorerCommand
{
    public override Task ExecuteWith(RCE rce)
    {
        // Nothing happens unless the examples library supports storage mutation; the pattern match
        // both checks and casts.
        ILibrary lib = rce.Browser.Examples.Library;
        if (lib is IStorageSiteMutableLibrary storedLib)
        {
            // Uses the selected folder, else the library's first path; First throws when GetPaths
            // yields no paths.
            ILibraryPath path = rce.Browser.Examples.SelectedPath ?? storedLib.GetPaths().First();
            new ExplorerAddMenu(
                rce,storedLib,path,(scriptData) =>
                {
                    try
                    {
                        OpenItem(rce, new StoredTemplate(scriptData, storedLib.Base), new(){ AddAfterActive = false } );
                    }
                    catch (Exception ex)
                    {
                        RhinoCode.Logger.Error($"Error opening new example item | {ex}");
                        rce.NotifyError(Localization.LocalizeString("Error opening new example item", 346));
                    }
                }).Show();
        }
        return Task.CompletedTask;
    }

    public override void UpdateState(RCE rce)
    {
        base.UpdateState(rce);
        // ANDed with the base result, so the base conditions still apply alongside mutability and
        // write access.
        Enabled &= rce.Browser.Examples.IsStorageSiteMutableLibrary && !rce.Browser.Examples.IsReadOnly;
    }
}

[CommandId("editor.examplesOpenItem", Keys.None, true, false)]
sealed class ExamplesOpenItemCommand : WithExplorerCommand, ICommandWithArgs<CodeOpenDroppedArgs>
{
    /// <summary>
    /// Runs the command with drop arguments. The using scope disposes the ArgsProvider as soon as
    /// Execute returns, so the arguments cover just this call.
    /// </summary>
    public new void Execute(CodeOpenDroppedArgs args) { using var _ = new ArgsProvider<CodeOpenDroppedArgs>(this, args); Execute(); }
    CodeOpenDroppedArgs? ICommandWithArgs<CodeOpenDroppedArgs>.Arguments { get; set; }

    public ExamplesOpenItemCommand()
    {
        Title = Localization.LocalizeString("Open Selected Example", 64);
        Description = Localization.LocalizeString("Open selected example", 65);
    }

    public override Task ExecuteWith(RCE rce)
    {
        CodeOpenDroppedArgs? args = ((ICommandWithArgs<CodeOpenDroppedArgs>)this).Arguments;
        // With drop arguments the caller decides whether the tab lands after the active one;
        // otherwise AddOptions.Default decides. Examples opened here are kept off the recent list.
        AddOptions options = new()
        {
            AddAfterActive = args?.AddAfterActive ?? AddOptions.Default.AddAfterActive,
            AddToRecent = false,
        };

        Template? example = rce.Browser.Examples.SelectedCode;
        if (example != null)
        {
            // GetCode can yield null, in which case nothing opens.
            Code? example_code = GetCode(rce, example);
            if (example_code != null)
            {
                OpenCode(rce, example_code, options);
            }
        }
        return Task.CompletedTask;
    }

    public override void UpdateState(RCE rce)
    {
        base.UpdateState(rce);
        // Assigned rather than ANDed, so only whether an example is selected decides the enabled
        // state here.
        Enabled = rce.Browser.Examples.HasSelectedCode;
    }
}

[CommandId("editor.examplesRemoveItem", Keys.None, true, false)]
sealed class ExamplesRemoveItemCommand : WithExplorerCommand
{
    public override Task ExecuteWith(RCE rce)
    {
        // Removes the selected example from the library cast to its mutable form; the as-cast
        // gives null for a library that is not mutable.
        RemoveItem(rce, rce.Browser.Examples.Library as IStorageSiteMutableLibrary, rce.Browser.Examples.SelectedCode);
        return Task.CompletedTask;
    }

    public override void UpdateState(RCE rce)
    {
        base.UpdateState(rce);
        // Requires a mutable, writable library and a selected item, on top of the base conditions.
        Enabled &= rce.Browser.Examples.IsStorageSiteMutableLibrary && !rce.Browser.Examples.IsReadOnly && rce.Browser.Examples.HasSelectedCode;
    }
}

[CommandId("editor.examplesRenameItem", Keys.None, true, false)]
sealed class ExamplesRenameItemCommand : WithExplorerCommand
{
    public override Task ExecuteWith(RCE rce)
    {
        // Resolves the target the same way as removal, but renames it.
        RenameItem(rce, rce.Browser.Examples.Library as IStorageSiteMutableLibrary, rce.Browser.Examples.SelectedCode);
        return Task.CompletedTask;
    }

    public override void UpdateState(RCE rce)
    {
        base.UpdateState(rce);
        Enabled &= rce.Browser.Examples.IsStorageSiteMutableLibrary && !rce.Browser.Examples.IsReadOnly && rce.Browser.Examples.HasSelectedCode;
    }
}

#endregion BrowserExamples

#region BrowserExplorer
/// <summary>
/// Clears the explorer directory and records an undoable action holding the prior directory.
/// </summary>
[CommandId("editor.explorerClearDir", Keys.None, true, true)]
sealed class ExploreClearDirectoryCommand : WithEditorReadyNotEmbeddedCommand
{
    public ExploreClearDirectoryCommand()
    {
        Title = Localization.LocalizeString("Clear Explorer", 649);
        Description = Localization.LocalizeString("Clears explorer directories", 650);
    }

    public override Task ExecuteWith(RCE rce)
    {
        // The prior value is captured before clearing, so Undo can restore it.
        Uri? priorValue = rce.ActiveState.ExplorerDirectory;
        rce.ActiveState.ExplorerDirectory = null;
        // A null redo target gives the action the clear label; Redo replays through SwitchTo,
        // which also hides the browser for a null target.
        rce.Actions.Push(new ExplorerChangeDirectoryCommand.Action(priorValue, null));
        return Task.CompletedTask;
    }
}

/// <summary>
/// Adds a new script to an explorer library, either directly for a given language and path or
/// through the add menu.
/// </summary>
[CommandId("editor.explorerAddItem", Keys.None, true, false)]
sealed class ExplorerAddItemCommand : WithExplorerCommand, ICommandWithArgs<ExplorerCommandArgs>, ICommandWithArgs<ExplorerAddItemCommandArgs>
{
    public new void Execute(ExplorerCommandArgs args) { using var _ = new ArgsProvider<ExplorerCommandArgs>(this, args); Execute(); }
    ExplorerCommandArgs? ICommandWithArgs<ExplorerCommandArgs>.Arguments { get; set; }

    public new void Execute(ExplorerAddItemCommandArgs args) { using var _ = new ArgsProvider<ExplorerAddItemCommandArgs>(this, args); Execute(); }
    ExplorerAddItemCommandArgs? ICommandWithArgs<ExplorerAddItemCommandArgs>.Arguments { get; set; }

    public ExplorerAddItemCommand()
    {
        Title = Localization.LocalizeString("Add New Script", 66);
        Description = Localization.LocalizeString("Add new script", 67);
    }

    public override Task ExecuteWith(RCE rce)
    {
        // Takes the library from explorer arguments, then add-item arguments, then the explorer's
        // own library if it is mutable; with none of these the command does nothing.
        if (TryGetLibraryFromArgs(rce, out IStorageSiteMutableLibrary? storedLib))
        {
            // Assemble template list for the add menu
            List<Template> templates = new(); // Start empty
            // Templates tray entries come first, then examples, each in query order; duplicates
            // between the two are kept.
            if (rce.Browser.Templates.HasLibrary)
                foreach (Template tmpl in rce.Browser.Templates.QueryTemplates())
                    templates.Add(tmpl);

            if (rce.Browser.Examples.HasLibrary)
                foreach (Template tmpl in rce.Browser.Examples.QueryTemplates())
                    templates.Add(tmpl);

            // Add-item arguments carry a language and path, either possibly null, and skip the
            // menu. Otherwise the menu opens at the selected or first library path.
            if (TryGetLanguageFromArgs(out var language, out ILibraryPath? path))
            {
                AddCode(rce, storedLib, path, language, AddData, templates);
            }
            else
            {
                // First throws InvalidOperationException when the library reports no paths.
                path = rce.Browser.Explorer.SelectedPath ?? storedLib.GetPaths().First();
                new ExplorerAddMenu(rce, storedLib, path, AddData, templates).Show();
            }

            // Shared callback for both the direct and menu paths; it builds Code from the dialog
            // data and opens it without placing it after the active tab.
            void AddData(EditScriptDialog.ScriptData scriptData)
            {
                // CreateCode sits outside the try, so only failures from OpenItem are logged and
                // reported here.
                Code code = scriptData.CreateCode();
                try
                {
                    OpenItem(rce, code, new() { AddAfterActive = false });
                }
                catch (Exception ex)
                {
                    RhinoCode.Logger.Error($"Error opening new explorer item | {ex}");
                    rce.NotifyError(Localization.LocalizeString("Error opening new explorer item", 347));
                }
            }
        }
        return Task.CompletedTask;
    }

    public override void UpdateState(RCE rce)
    {
        base.UpdateState(rce);
        Enabled &= rce.Browser.Explorer.IsStorageSiteMutableLibrary && !rce.Browser.Explorer.IsReadOnly;
    }

    /// <summary>
    /// Explicit ExplorerCommandArgs win over add-item arguments, which win over the explorer's
    /// current library. Both argument properties are nullable structs, so each pattern match
    /// succeeds only when a value was set for the current call.
    /// </summary>
    bool TryGetLibraryFromArgs(RCE rce, out IStorageSiteMutableLibrary? storedLib)
    {
        storedLib = null;
        if (((ICommandWithArgs<ExplorerCommandArgs>)this).Arguments is ExplorerCommandArgs exArgs)
        {
            storedLib = exArgs.StoredLibrary;
            return true;
        }
        else if (((ICommandWithArgs<ExplorerAddItemCommandArgs>)this).Arguments is ExplorerAddItemCommandArgs addArgs)
        {
            storedLib = addArgs.StoredLibrary;
            return true;
        }
        else if (rce.Browser.Explorer.Library is IStorageSiteMutableLibrary explorerLib)
        {
            storedLib = explorerLib;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Only add-item arguments supply a language. It returns true even when Language and Path are
    /// both null, and that still routes the call to AddCode rather than the menu.
    /// </summary>
    bool TryGetLanguageFromArgs(out ILanguage? language, out ILibraryPath? path)
    {
        language = null;
        path = null;
        if (((ICommandWithArgs<ExplorerAddItemCommandArgs>)this).Arguments is ExplorerAddItemCommandArgs addArgs)
        {
            language = addArgs.Language;
            path = addArgs.Path;
            return true;
        }
        return false;
    }
}

/// <summary>
/// Argument bundle for adding a script without the menu: the target library, plus an optional
/// folder and language.
/// </summary>
readonly struct ExplorerAddItemCommandArgs
{
    public IStorageSiteMutableLibrary StoredLibrary { get; }
    public ILibraryPath? Path { get; }
    public ILanguage? Language { get; }

    public ExplorerAddItemCommandArgs(IStorageSiteMutableLibrary storedLib, ILibraryPath? path, ILanguage? language)
    {
        StoredLibrary = storedLib;
        Path = path;
        Language = language;
    }
}

/// <summary>
/// Lets the user pick a directory from a storage site and points the explorer at it, with undo.
/// </summary>
[CommandId("editor.explorerChangeDir", Keys.None, true, true)]
sealed class ExplorerChangeDirectoryCommand : WithEditorReadyNotEmbeddedCommand
{
    public ExplorerChangeDirectoryCommand()
    {
        Title = Localization.LocalizeString("Change Explorer Directory", 68);
        Description = Localization.LocalizeString("Change explorer directory", 69);
    }

    public override async Task ExecuteWith(RCE rce)
    {
        // A null site leaves everything unchanged.
        var site = await rce.SelectStorageSiteWhereCanOpenAsync<Form>();
        if (site is not null)
        {
            // The opened context is disposed at the end of this block, after the path has been
            // read from it.
            using var ctx = site.Open<Form>(rce, RhinoCodeEditor.Themes.ThemeRegistry.StorageSiteTheme);
            var path = ctx.GetPath(Localization.LocalizeString("Select Directory", 448));
            if (path is not null)
            {
                // The action is pushed before the switch, so its undo target is the directory
                // still current at this point.
                rce.Actions.Push(new Action(rce.ActiveState.ExplorerDirectory, path));
                await SwitchTo(rce, path);
            }
        }
    }

    /// <summary>
    /// Applies a directory and shows the browser for a non-null directory, hiding it for null. Both
    /// the command and Undo/Redo use it.
    /// </summary>
    static Task SwitchTo(RCE rce, Uri? directoryUri)
    {
        rce.ActiveState.ExplorerDirectory = directoryUri;
        rce.ActiveOptions.ShowBrowser = directoryUri is not null;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Undo record for explorer directory changes. It stores both endpoints so either direction can
    /// be replayed.
    /// </summary>
    public sealed class Action: CommandAction
    {
        readonly Uri? _undoTo;
        readonly Uri? _redoTo;

        /// <summary>
        /// Format string with one placeholder, filled from the redo target's endpoint title.
        /// </summary>
        static readonly string s_name = Localization.LocalizeString("Explore {0}", 651);
        static readonly string s_clear = Localization.LocalizeString("Clear Explorer", 652);

        /// <summary>
        /// Switching to no folder is named as a clear.
        /// </summary>
        public Action(Uri? undoTo, Uri? redoTo)
            : base(redoTo is null ? s_clear : string.Format(s_name, redoTo.GetEndpointTitle()))
        {
            _undoTo = undoTo;
            _redoTo = redoTo;
        }


        /// <summary>
        /// Both directions go through SwitchTo, so they also set browser visibility from whether
        /// the target is null.
        /// </summary>
        public override Task Redo(RCE rce) => SwitchTo(rce, _redoTo);
        public override Task Undo(RCE rce) => SwitchTo(rce, _undoTo);
    }
}

/// <summary>
/// Points the explorer at the folder containing the active script and brings the explorer tray
/// forward.
/// </summary>
[CommandId("editor.explorerChangeDirActiveCode", Keys.None, true, true)]
sealed class ExplorerChangeDirectoryToActiveCodeCommand : WithCodeStoredCommand
{
    public ExplorerChangeDirectoryToActiveCodeCommand()
    {
        Title = Localization.LocalizeString("Explore Path", 70);
        Description = Localization.LocalizeString("Change explorer directory to active script location", 71);
    }

    public override Task ExecuteWith(RCE rce)
    {
        IStateCode? active = rce.ActiveState.ActiveCode;
        // Nothing happens when the active script's storage has no URI or that URI has no parent.
        if (active != null && active.Code.Storage.Uri is Uri uri)
        {
            if (uri.GetParentUri() is Uri parentUri)
            {
                Uri? priorValue = rce.ActiveState.ExplorerDirectory;
                rce.ActiveState.ExplorerDirectory = parentUri;
                rce.ActiveState.ActiveBrowser = BrowsersTray.Explorer;
                rce.ActiveOptions.ShowBrowser = true;
                // Pushed after the change, with the directory read before it as the undo target.
                // Unlike SwitchTo, this path also selects the explorer tray.
                rce.Actions.Push(new ExplorerChangeDirectoryCommand.Action(priorValue, parentUri));
            }
        }
        return Task.CompletedTask;
    }
}

/// <summary>
/// Names the mutable library a command should act on, taking precedence over the explorer's current
/// library.
/// </summary>
struct ExplorerCommandArgs
{
    public IStorageSiteMutableLibrary StoredLibrary { get; }
    public ExplorerCommandArgs(IStorageSiteMutableLibrary storedLib)
    {
        StoredLibrary = storedLib;
    }
}

/// <summary>
/// Targets one code item in a given library, for removal or renaming.
/// </summary>
struct ExplorerItemCommandArgs
{
    public IStorageSiteMutableLibrary StoredLibrary { get; }
    public ICode Code { get; }

    public ExplorerItemCommandArgs(IStorageSiteMutableLibrary storedLib, ICode code)
    {
        StoredLibrary = storedLib;
        Code = code;
    }
}

/// <summary>
/// Opens a script in the editor, either a code item passed in or the explorer's current selection.
/// </summary>
[CommandId("editor.explorerOpenItem", Keys.None, true, false)]
sealed class ExplorerOpenItemCommand : WithExplorerCommand, ICommandWithArgs<CodeOpenDroppedArgs>, ICommandWithArgs<CodeOpenArgs>
{
    public ExplorerOpenItemCommand()
    {
        Title = Localization.LocalizeString("Open Selected Script", 72);
        Description = Localization.LocalizeString("Open selected script to edit", 73);
    }

    public new void Execute(CodeOpenDroppedArgs args) { using var _ = new ArgsProvider<CodeOpenDroppedArgs>(this, args); Execute(); }
    CodeOpenDroppedArgs? ICommandWithArgs<CodeOpenDroppedArgs>.Arguments { get; set; }

    public new void Execute(CodeOpenArgs args) { using var _ = new ArgsProvider<CodeOpenArgs>(this, args); Execute(); }
    CodeOpenArgs? ICommandWithArgs<CodeOpenArgs>.Arguments { get; set; }

    public override Task ExecuteWith(RCE rce)
    {
        AddOptions options = new();
        // Explicit code arguments take precedence and return early, so the selection is not
        // consulted.
        if (((ICommandWithArgs<CodeOpenArgs>)this).Arguments is CodeOpenArgs cArgs)
        {
            options.AddAfterActive = cArgs.AddAfterActive;
            try
            {
                OpenItem(rce, cArgs.Code, options);
            }
            catch (Exception ex)
            {
                RhinoCode.Logger.Error($"Error opening explorer item | {ex}");
                rce.NotifyError(Localization.LocalizeString("Error opening explorer item", 348));
            }
            return Task.CompletedTask;
        }
        else if (((ICommandWithArgs<CodeOpenDroppedArgs>)this).Arguments is CodeOpenDroppedArgs dArgs)
        {
            options.AddAfterActive = dArgs.AddAfterActive;
        }

        Template? selected = rce.Browser.Explorer.SelectedCode;
        if (selected is not null)
        {
            try
            {
                OpenItem(rce, selected, options);
            }
            catch(Exception ex)
            {
                RhinoCode.Logger.Error($"Error opening explorer item | {ex}");
                rce.NotifyError(Localization.LocalizeString("Error opening explorer item", 349));
            }
        }
        return Task.CompletedTask;
    }

    public override void UpdateState(RCE rce)
    {
        base.UpdateState(rce);
        // Assigned rather than ANDed, so the selection alone decides the enabled state.
        Enabled = rce.Browser.Explorer.HasSelectedCode;
    }
}

/// <summary>
/// Targets a folder in a given library; the path may be null.
/// </summary>
struct ExplorerPathCommandArgs
{
    public IStorageSiteMutableLibrary StoredLibrary { get; }
    public ILibraryPath? Path { get; }

    public ExplorerPathCommandArgs(IStorageSiteMutableLibrary storedLib, ILibraryPath? path)
    {
        StoredLibrary = storedLib;
        Path = path;
    }
}

/// <summary>
/// Removes a folder or script named by arguments, or else the explorer selection.
/// </summary>
[CommandId("editor.explorerRemoveItem", Keys.None, true, false)]
sealed class ExplorerRemoveItemCommand : WithExplorerCommand, ICommandWithArgs<ExplorerPathCommandArgs>, ICommandWithArgs<ExplorerItemCommandArgs>
{
    public ExplorerRemoveItemCommand()
    {
        Title = Localization.LocalizeString("Remove Selected Script", 74);
        Description = Localization.LocalizeString("Remove selected script", 75);
    }

    public new void Execute(ExplorerPathCommandArgs args) { using var _ = new ArgsProvider<ExplorerPathCommandArgs>(this, args); Execute(); }
    ExplorerPathCommandArgs? ICommandWithArgs<ExplorerPathCommandArgs>.Arguments { get; set; }

    public new void Execute(ExplorerItemCommandArgs args) { using var _ = new ArgsProvider<ExplorerItemCommandArgs>(this, args); Execute(); }
    ExplorerItemCommandArgs? ICommandWithArgs<ExplorerItemCommandArgs>.Arguments { get; set; }

    public override Task ExecuteWith(RCE rce)
    {
        // Path arguments are checked first, then item arguments. Without either, it uses the
        // explorer selection, with the library cast to its mutable form (null if it is not
        // mutable).
        if (TryGetLibraryPathFromArgs(out IStorageSiteMutableLibrary? removeLib, out ILibraryPath? path))
        {
            RemovePath(rce, removeLib, path);
        }
        else if (TryGetLibraryCodeFromArgs(out removeLib, out ICode? code))
        {
            RemoveItem(rce, removeLib, code);
        }
        else
        {
            RemoveItem(rce, rce.Browser.Explorer.Library as IStorageSiteMutableLibrary, rce.Browser.Explorer.SelectedCode);
        }
        return Task.CompletedTask;
    }

    public override void UpdateState(RCE rce)
    {
        base.UpdateState(rce);
        Enabled &= rce.Browser.Explorer.IsStorageSiteMutableLibrary && !rce.Browser.Explorer.IsReadOnly && rce.Browser.Explorer.HasSelectedCode;
    }
}

/// <summary>
/// Renames a folder or script, resolving the target the same way as removal.
/// </summary>
[CommandId("editor.explorerRenameItem", Keys.None, true, false)]
sealed class ExplorerRenameItemCommand : WithExplorerCommand, ICommandWithArgs<ExplorerPathCommandArgs>, ICommandWithArgs<ExplorerItemCommandArgs>
{
    public ExplorerRenameItemCommand()
    {
        Title = Localization.LocalizeString("Rename Selected Script", 76);
        Description = Localization.LocalizeString("Rename selected script", 77);
    }

    public new void Execute(ExplorerPathCommandArgs args) { using var _ = new ArgsProvider<ExplorerPathCommandArgs>(this, args); Execute(); }
    ExplorerPathCommandArgs? ICommandWithArgs<ExplorerPathCommandArgs>.Arguments { get; set; }

    public new void Execute(ExplorerItemCommandArgs args) { using var _ = new ArgsProvider<ExplorerItemCommandArgs>(this, args); Execute(); }
    ExplorerItemCommandArgs? ICommandWithArgs<ExplorerItemCommandArgs>.Arguments { get; set; }

    public override Task ExecuteWith(RCE rce)
    {
        // Same order as removal: path arguments, then item arguments, then the explorer selection.
        if (TryGetLibraryPathFromArgs(out IStorageSiteMutableLibrary? renameLib, out ILibraryPath? path))
        {
            RenamePath(rce, renameLib, path);
        }
        else if (TryGetLibraryCodeFromArgs(out renameLib, out ICode? code))
        {
            RenameItem(rce, renameLib, code);
        }
        else
        {
            RenameItem(rce, rce.Browser.Explorer.Library as IStorageSiteMutableLibrary, rce.Browser.Explorer.SelectedCode);
        }
        return Task.CompletedTask;
    }

    public override void UpdateState(RCE rce)
    {
        base.UpdateState(rce);
        Enabled &= rce.Browser.Explorer.IsStorageSiteMutableLibrary && !rce.Browser.Explorer.IsReadOnly && rce.Browser.Explorer.HasSelectedCode;
    }
}
#endregion BrowserExplorer

#region HelpBrowser
/// <summary>
/// Resets the help panel search to no search term.
/// </summary>
[CommandId("editor.clearHelpSearch", Keys.None, true, true)]
sealed class HelpClearSearchCommand : WithInitCommand
{
    public HelpClearSearchCommand()
    {
        Title = Localization.LocalizeString("Clear Search", 344);
        Description = Localization.LocalizeString("Clear search in Help panel", 345);
    }

    public override Task ExecuteWith(RCE rce)
    {
        // The criteria produce a new no-search copy; when that fails, the stored criteria stay as
        // they are.
        if (rce.ActiveState.ActiveHelpSearchCriteria.TryWithNoSearch(out HelpTrayCriteria noSearchCriteria))
        {
            rce.ActiveState.SetHelpSearchCriteria(noSearchCriteria);
        }
        return Task.CompletedTask;
    }

    public override void UpdateState(RCE rce)
    {
        base.UpdateState(rce);
        // Any search term that differs from HelpTrayCriteria.None's term keeps the command
        // enabled, so it is disabled once the search is already empty.
        Enabled &= rce.ActiveState.ActiveHelpSearchCriteria.SearchTerm != HelpTrayCriteria.None.SearchTerm;
    }
}

/// <summary>
/// Flips case-sensitive matching for the help search.
/// </summary>
[CommandId("editor.toggleHelpMatchCase", Keys.None, true, true)]
sealed class HelpToggleMatchCaseCommand : WithInitCommand
{
    public HelpToggleMatchCaseCommand()
    {
        Title = Localization.LocalizeString("Toggle Match Case (Help Panel)", 104);
        Description = Localization.LocalizeString("Toggle matching case in help panel", 105);
    }

    public override Task ExecuteWith(RCE rce)
    {
        HelpTrayCriteria currentCriteria = rce.ActiveState.ActiveHelpSearchCriteria;
        // The flipped criteria may be rejected for the current term; then the stored criteria stay
        // unchanged and the user sees an error.
        if (currentCriteria.TryWithCaseSensitive(!currentCriteria.IsCaseSensitive, out HelpTrayCriteria criteria))
        {
            rce.ActiveState.SetHelpSearchCriteria(criteria);
            // Read back from the stored criteria, so the button shows the value that was accepted.
            Highlighted = rce.ActiveState.ActiveHelpSearchCriteria.IsCaseSensitive;
        }
        else
        {
            rce.NotifyError(Localization.LocalizeString("Match Case is invalid for search term", 615));
        }
        return Task.CompletedTask;
    }

    public override void UpdateState(RCE rce)
    {
        base.UpdateState(rce);
        // Keeps the button highlight in step with criteria changed by other commands.
        Highlighted = rce.ActiveState.ActiveHelpSearchCriteria.IsCaseSensitive;
    }
}

[CommandId("editor.toggleHelpRegex", Keys.None, true, true)]
sealed class HelpToggleRegexCommand : WithInitCommand
{
    public HelpToggleRegexCommand()
    {
        Title = Localization.LocalizeString("Toggle Regular Expressions (Help Panel)", 379);
        Description = Localization.LocalizeString("Toggle using regular expressions in help panel", 380);
    }

    public override Task ExecuteWith(RCE rce)
    {
        HelpTrayCriteria currentCriteria = rce.ActiveState.ActiveHelpSearchCriteria;
        // Same flip-and-validate pattern as match case; on failure the help panel also shows its
        // error state before the notification.
        if (currentCriteria.TryWithRegex(!currentCriteria.IsRegex, out HelpTrayCriteria criteria))
        {
            rce.ActiveState.SetHelpSearchCriteria(criteria);
            Highlighted = rce.ActiveState.ActiveHelpSearchCriteria.IsRegex;
        }
        else
        {
            rce.Browser.Help.ShowError();
            rce.NotifyError(Localization.LocalizeString("Regular Expression is invalid for search term", 616));
        }
        return Task.CompletedTask;
    }

    public override void UpdateState(RCE rce)
    {
        base.UpdateState(rce);
        Highlighted = rce.ActiveState.ActiveHelpSearchCriteria.IsRegex;
    }
}

[CommandId("editor.toggleHelpWholeWord", Keys.None, true, true)]
sealed class HelpToggleWholeWordCommand : WithInitCommand
{
    public HelpToggleWholeWordCommand()
    {
        Title = Localization.LocalizeString("Toggle Match Whole Word (Help Panel)", 230);
        Description = Localization.LocalizeString("Toggle matching whole word in help panel", 231);
    }

    public override Task ExecuteWith(RCE rce)
    {
        HelpTrayCriteria currentCriteria = rce.ActiveState.ActiveHelpSearchCriteria;
        // Same flip-and-validate pattern; a rejected whole-word setting leaves the criteria
        // unchanged.
        if (currentCriteria.TryWithWholeWord(!currentCriteria.IsWholeWord, out HelpTrayCriteria criteria))
        {
            rce.ActiveState.SetHelpSearchCriteria(criteria);
            Highlighted = rce.ActiveState.ActiveHelpSearchCriteria.IsWholeWord;
        }
        else
        {
            rce.NotifyError(Localization.LocalizeString("Whole Word is invalid for search term", 617));
        }
        return Task.CompletedTask;
    }

    public override void UpdateState(RCE rce)
    {
        base.UpdateState(rce);
        // ORed after the base check, so debugging enables the toggle even when the base result
        // disabled it.
        Enabled |= rce.ActiveState.CurrentState == EditorState.DebuggingCode; // Allow whole word toggle while debugging code.
        Highlighted = rce.ActiveState.ActiveHelpSearchCriteria.IsWholeWord;
    }
}
#endregion
