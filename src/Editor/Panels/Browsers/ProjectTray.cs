/*
 * Shows the editor's active project as a tree: the project's own folders and scripts, then a
 * Libraries folder of its language libraries, then a Shared folder of resources. Editor state
 * updates decide which project is shown, switching project events off for the old one and on for
 * the new one, and enabling the tray only when a project is adopted. A refresh builds a new root
 * item, fills it through ExpandProjectAsync and the ExpandItemAsync overrides, restores the
 * earlier expand states and only then hands the root to the tree. Folder and script listings pass
 * through the option-driven filters before sorting. The mouse handlers share the grabbed item and
 * position fields, so that a press on a script followed by enough movement starts a drag.
 */
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Editor.Commands;
using RhinoCodeEditor.Extensions;
using RhinoCodeEditor.Menus;
using RhinoCodeEditor.Themes;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RhinoCodeEditor.Editor.Panels.Browsers
{
    /// <summary>
    /// Browser tray bound to a single IProject as its library; it reacts to both editor state
    /// (IStatedControl) and editor options (IOptionsControl).
    /// </summary>
    internal sealed class ProjectTray : BaseBrowserLibraryTray<IProject, ILibraryFilter,
        ProjectPath, ProjectCode>, IOptionsControl, IStatedControl
    {
        /// <summary>
        /// Kept so that library context menus can reach the active command set.
        /// </summary>
        private readonly RCE _rce;
        private readonly ProjectSaveCommand _saveCmd;
        private readonly ProjectOpenItemCommand _openItemCmd;
        private readonly ProjectAddItemCommand _addItemCmd;
        private readonly ProjectEditItemCommand _editItemCmd;
        private readonly ProjectRemoveItemCommand _removeItemCmd;
        private readonly ProjectAddLibraryCommand _addLibCmd;
        private readonly ProjectAddResourceCommand _addResCmd;
        private readonly ProjectRunItemCommand _runItemCmd;
        /// <summary>
        /// Minimum pointer travel from the press point before a drag starts; any move shorter than
        /// this distance is ignored.
        /// </summary>
        private const int GRAB_OFFSET = 6;
        /// <summary>
        /// Set together with _grabbedPosition only on a primary press over a project script; both
        /// are cleared on release and after a drag begins.
        /// </summary>
        private ProjectCodeItem _grabbedItem;
        private PointF? _grabbedPosition;
        private readonly ModifiedDot _modifiedDot;

        public ProjectTray(RCE rce) : base(Localization.LocalizeString("Project", 386))
        {
            _rce = rce;
            var commands = rce.ActiveCommands;
            // Commands are resolved once here and reused by the header buttons, the context menus,
            // double click and drag.
            _saveCmd = commands.Find<ProjectSaveCommand>();
            _openItemCmd = commands.Find<ProjectOpenItemCommand>();
            _addItemCmd = commands.Find<ProjectAddItemCommand>();
            _editItemCmd = commands.Find<ProjectEditItemCommand>();
            _removeItemCmd = commands.Find<ProjectRemoveItemCommand>();
            _addLibCmd = commands.Find<ProjectAddLibraryCommand>();
            _addResCmd = commands.Find<ProjectAddResourceCommand>();
            _runItemCmd = commands.Find<ProjectRunItemCommand>();

            // The dot beside the title marks unsaved project changes; it shows once a project is
            // modified.
            _modifiedDot = new ModifiedDot { Visible = false };
            // Added to the left tray so the dot sits beside the title rather than among the action
            // buttons.
            m_header.LeftTray.AddToTray(_modifiedDot, false);
            m_header.RightTray.AddToTray(_addItemCmd.CreateButton());
            m_header.RightTray.AddToTray(_saveCmd.CreateButton());

            // These four handlers are removed again in Dispose.
            m_treeControl.MouseDoubleClick += OnTreeDoubleClick;
            m_treeControl.MouseDown += OnMouseDownOnTree;
            m_treeControl.MouseUp += OnMouseUpOnTree;
            m_treeControl.MouseMove += OnMouseMoveOnTree;

            // Enabled once a project is adopted.
            Enabled = false;
        }

        public bool HasSelectedLibrary => SelectedLibrary is not null;
        public bool HasSelectedLibraryCode => SelectedLibraryCode is not null;
        public bool HasSelectedResource => SelectedResource is not null;

        /// <summary>
        /// Returns the library of a selected library or library-folder node; for a selected library
        /// script, it uses the parent's library when the parent is a library node, and null in
        /// every other case.
        /// </summary>
        public ILanguageLibrary SelectedLibrary
        {
            get => (m_treeControl.SelectedItem as ProjectLibBase)?.Library ??
            ((m_treeControl.SelectedItem as ProjectLibraryCodeItem)?.Parent is ProjectLibBase p ? p.Library : null);
        }

        /// <summary>
        /// Non-null only when a script inside a library is selected; project scripts are not
        /// counted here.
        /// </summary>
        public ICode SelectedLibraryCode => (m_treeControl.SelectedItem as ProjectLibraryCodeItem)?.Code;

        public ProjectResource SelectedResource => (m_treeControl.SelectedItem as ProjectResourceItem)?.Resource;

        /// <summary>
        /// Sends the current project back through OnLibraryChanged, the same route UpdateState
        /// takes when storage, libraries or resources change.
        /// </summary>
        public void RefreshProject()
        {
            OnLibraryChanged(m_library);
        }
        public override BrowsersTray TrayType => BrowsersTray.Project;

        public override void UpdateStyle(RCE rce)
        {
            base.UpdateStyle(rce);

            // Static call, so the shared error icon is refreshed for every row at once, not per
            // item.
            ItemDrawable.UpdateTheme();
        }

        StateScope IStatedControl.StateScope { get; } = StateScope.Editor;

        /// <summary>
        /// Does nothing unless the change touches a project. A switch of active project drops the
        /// old one and adopts the new one. Any other storage, library or resource change only
        /// reloads the current project. In both cases the header is then updated.
        /// </summary>
        void IStatedControl.UpdateState(RCE rce)
        {
            IState state = rce.ActiveState;
            IStateChange change = state.CurrentChange;

            if (change.AnyProjectChanges())
            {
                if (change.ActiveProjectChanged)
                {
                    // Drop runs before the new project is read, so the outgoing project's events
                    // are already off; a null Library is accepted.
                    DropProject(Library);

                    // The tray stays disabled with no library both when no project is active and
                    // when adoption fails.
                    if (state.ActiveProject?.Project is IProject prj && AdoptProject(prj))
                    {
                        Enabled = true;
                        Library = prj;
                    }
                    else
                    {
                        Enabled = false;
                        Library = null;
                    }
                }
                else if (change.Project.ProjectStorageChanged ||
                    change.Project.ProjectLibrariesChanged || change.Project.ProjectResourcesChanged)
                {
                    OnLibraryChanged(m_library);
                }

                // Relies on enum order: any stored status ranked below Saved counts as modified,
                // and no active state project counts as unmodified.
                bool isModified = state.ActiveProject is IStateProject stateProject && stateProject.LastStoredStatus < StorageStatus.Saved;
                UpdateHeader(isModified);
            }
        }

        OptionsScope IOptionsControl.OptionsScope { get; } = OptionsScope.Editor;

        /// <summary>
        /// Filters must be replaced before the refresh, because the expansion methods read
        /// m_filters. The refresh task is discarded and not awaited.
        /// </summary>
        void IOptionsControl.UpdateOptions(RCE rce)
        {
            UpdateFilters(rce.ActiveOptions.BrowserFilters);

            _ = RefreshAsync();
        }

        /// <summary>
        /// Returns Ok without touching storage when no project is set, and clears the tree instead.
        /// The tree is disabled while the new root is built.
        /// </summary>
        protected override async Task<Result> RefreshAsync()
        {
            Result res = Result.Ok;

            if (m_library != null)
            {
                m_treeControl.Enabled = false;
                BeginRefresh();

                ILibraryFilter filter = GetLibraryFilter();

                // Expand states are taken from the old root before it is replaced, so open folders
                // can be reopened on the new tree.
                var expandStates = m_root?.GetExpandStates();
                m_root = new ProjectRootItem(m_library);

                res = await ExpandProjectAsync(m_root, filter);

                // On failure the new root is not given to the tree, so the control keeps showing
                // its previous data store.
                if (res.Success)
                {
                    await SetExpandStatesAsync(expandStates, m_root, filter);

                    m_treeControl.DataStore = m_root;
                }

                EndRefresh();
                m_treeControl.Enabled = true;
            }
            else ClearTree();

            return res;
        }

        /// <summary>
        /// Clears the root, fills it with the project's own content, and then appends the Libraries
        /// and Shared folders, which therefore always come after project folders and scripts.
        /// Libraries and resources are listed in project order and are not filtered. Any exception
        /// is logged and returned as a failed Result.
        /// </summary>
        private async Task<Result> ExpandProjectAsync(LibraryPathItem item, ILibraryFilter filter)
        {
            item.Children.Clear();

            Result res;

            try
            {
                // The cast selects the ITreeGridItem overload instead of the LibraryPathItem one.
                res = await ExpandItemAsync((ITreeGridItem)item, filter);

                if (res.Failure)
                {
                    // A failed root expansion stops early, so the Libraries and Shared folders are
                    // not added.
                    return res;
                }

                ProjectLibrariesItem libItem = new ();
                foreach (var lib in m_library.Libraries)
                {
                    libItem.Children.Add(new ProjectLibraryItem(lib));
                }

                ProjectResourcesItem resItem = new ();
                foreach (var resource in m_library.Resources)
                {
                    resItem.Children.Add(new ProjectResourceItem(resource));
                }

                item.Children.Add(libItem);
                item.Children.Add(resItem);
            }
            catch (Exception ex)
            {
                RhinoCode.Logger.Error($"Error refreshing project item: {item} | {ex}");

                res = Result.Fail(ex.Message, ex);
            }

            return res;
        }

        /// <summary>
        /// Library nodes are expanded here. Every other node goes to the base implementation. A
        /// library whose base path is missing fails at once, without touching storage.
        /// </summary>
        protected override async Task<Result> ExpandItemAsync(ITreeGridItem treeitem, ILibraryFilter filter)
        {
            if (treeitem is ProjectLibBase plitem)
            {
                if (plitem is ProjectLibraryItem pl && pl.IsErrored)
                {
                    return Result.Fail("Error expanding missing project library");
                }

                BeginRefresh();

                var res = await ExpandLibraryAsync(plitem, filter);

                EndRefresh();

                if (res.Success)
                {
                    // Expanded is set only after a successful listing, so a failed library node
                    // stays collapsed.
                    plitem.Expanded = true;
                }

                return res;
            }

            return await base.ExpandItemAsync(treeitem, filter);
        }

        /// <summary>
        /// Lists a project folder: its subfolders first, then its scripts, each filtered and
        /// sorted. Folders directly under the root are expanded eagerly; their own subfolders are
        /// not, because those are no longer at the root.
        /// </summary>
        protected override async Task<Result> ExpandItemAsync(LibraryPathItem item, ILibraryFilter filter)
        {
            Result res = Result.Ok;
            item.Children.Clear();

            try
            {
                var folder = m_library.Traverse(item.Path);

                // The explicit loop type casts each filtered path to ProjectPath; an
                // InvalidCastException would fall into the catch below and fail the whole
                // expansion.
                foreach (ProjectPath p in FilterPaths(folder.GetPaths()))
                {
                    var pathItem = new ProjectPathItem(m_library, p);

                    if (item.Path.IsRoot)
                    {
                        // The result of this nested expansion is ignored, so a failing top-level
                        // folder is still added, just without children.
                        await ExpandItemAsync((ITreeGridItem)pathItem, filter);
                    }

                    item.Children.Add(pathItem);
                }

                foreach (ProjectCode s in FilterCodes(folder.GetCodes()))
                {
                    item.Children.Add(new ProjectCodeItem(s));
                }
            }
            catch (Exception ex)
            {
                RhinoCode.Logger.Error($"Error refreshing project library item: {item} | {ex}");

                res = Result.Fail(ex.Message, ex);
            }

            return res;
        }

        /// <summary>
        /// Lists one library folder. Libraries implementing IFastLibrary may not be loaded yet; for
        /// those, Expand runs on a worker thread first, and the tray is disabled meanwhile.
        /// </summary>
        private async Task<Result> ExpandLibraryAsync(ProjectLibBase item, ILibraryFilter filter)
        {
            Result res = Result.Ok;
            item.Children.Clear();

            try
            {
                var lib = item.Library;

                if (lib is IFastLibrary fastLib && !fastLib.IsExpanded(item.Path))
                {
                    Enabled = false;

                    try
                    {
                        await Task.Run(() => {fastLib.Expand(item.Path, filter);});
                    }
                    finally
                    {
                        // Re-enabled in finally, so an exception from Expand does not leave the
                        // tray disabled; the outer catch then reports it.
                        Enabled = true;
                    }
                }

                var folder = lib.Traverse(item.Path);

                foreach (ILibraryPath p in FilterPaths(folder.GetPaths()))
                {
                    ProjectLibraryPathItem pathItem = new (lib, p);
                    item.Children.Add(pathItem);
                }

                // Library scripts use the stricter filter that also hides scripts of any language.
                foreach (ICode s in FilterLibraryCodes(folder.GetCodes()))
                {
                    ProjectLibraryCodeItem codeItem = new (s);
                    item.Children.Add(codeItem);
                }
            }
            catch (Exception ex)
            {
                RhinoCode.Logger.Error($"Error refreshing project library item: {item} | {ex}");

                res = Result.Fail(ex.Message, ex);
            }

            return res;
        }

        /// <summary>
        /// The project tray always expands with LibraryFilter.Any; the option filters are applied
        /// afterwards by the Filter methods.
        /// </summary>
        protected override ILibraryFilter GetLibraryFilter()
        {
            return LibraryFilter.Any;
        }

        /// <summary>
        /// The base menu handling runs first, then a menu is chosen by node type. Editable project
        /// folders get the add-script menu, and read-only folders get an open menu when their URI
        /// becomes a storage entry. Library root nodes get no menu. Library folders and scripts get
        /// the explorer menu.
        /// </summary>
        protected override void OnItemContextMenu(BrowserTreeItem item)
        {
            base.OnItemContextMenu(item);

            if (item is ProjectPathItem pathItem)
            {
                if (!pathItem.Path.IsReadOnlyCollection)
                {
                    new ProjectMenu(Library, pathItem.Path, _addItemCmd).Show();
                }
                else if (StorageEntry.TryCreate(((LibraryPath)pathItem.Path).Uri, out var entry))
                {
                    new ProjectPathMenu(_openItemCmd, entry).Show();
                }
                else return;
            }
            else if (item is ProjectCodeItem codeItem)
            {
                new ProjectCodeMenu(_openItemCmd, _runItemCmd, codeItem.Code).Show();
            }
            else if (item is ProjectLibrariesItem)
            {
                new ProjectMenu(Library, _addLibCmd).Show();
            }
            else if (item is ProjectLibraryItem)
            {
                return;
            }
            else if (item is ProjectLibraryPathItem lp)
            {
                // A mutable library from a storage site is preferred; otherwise the plain library
                // is passed.
                if (TryGetStoredLibrary(lp.Library, out var storedLib))
                {
                    ExplorerTray.ShowExploreMenu(_rce.ActiveCommands, storedLib, lp.Path);
                }
                else
                {
                    ExplorerTray.ShowExploreMenu(_rce.ActiveCommands, lp.Library, lp.Path);
                }
            }
            else if (item is ProjectLibraryCodeItem lc)
            {
                // The script's folder is the parent's path when the parent is a library folder.
                // When the parent is the library node itself, the first library path is used,
                // which is the path that node was built with.
                var lib = ((ProjectLibBase)lc.Parent).Library;

                ILibraryPath p = lib.GetPaths().First();
                if (lc.Parent is ProjectLibraryPathItem lpp)
                {
                    p = lpp.Path;
                }

                if (TryGetStoredLibrary(lib, out var storedLib))
                {
                    ExplorerTray.ShowExploreMenu(_rce.ActiveCommands, storedLib, p, lc.Code);
                }
                else
                {
                    ExplorerTray.ShowExploreMenu(_rce.ActiveCommands, lib, p, lc.Code);
                }
            }
            else if (item is ProjectResourcesItem)
            {
                new ProjectMenu(Library, _addResCmd).Show();
            }
        }

        /// <summary>
        /// For each path, filters are asked in order, and the first one that answers Include or
        /// Exclude decides. Include may substitute the inspected path; Exclude maps to null. If no
        /// filter decides, the path is kept as it is. Nulls, including a null inspected path, are
        /// dropped by OfType before the sort by URI endpoint. Example: filters A and B, where A
        /// does not decide and B answers Exclude, means the path is hidden.
        /// </summary>
        private IEnumerable<ILibraryPath> FilterPaths(IEnumerable<ILibraryPath> paths)
        {
            return paths.Select(p =>
            {
                foreach (BrowserFilter f in m_filters)
                {
                    switch (f.TryInspectPath(p, out ILibraryPath inspected))
                    {
                        case BrowserFilterAction.Include:
                            return inspected;
                        case BrowserFilterAction.Exclude:
                            return null;
                    }
                }

                return p;
            }).OfType<ILibraryPath>().OrderBy(p => p, new LibraryPathSorterByUriEndpoint());
        }

        /// <summary>
        /// Uses the same first-decision rule as FilterPaths, applied to scripts, then sorts by
        /// title.
        /// </summary>
        private IEnumerable<ICode> FilterCodes(IEnumerable<ICode> codes)
        {
            return codes.Select(c =>
            {
                foreach (BrowserFilter f in m_filters)
                {
                    switch (f.TryInspectCode(c, out ICode inspected))
                    {
                        case BrowserFilterAction.Include:
                            return inspected;
                        case BrowserFilterAction.Exclude:
                            return null;
                    }
                }

                return c;
            }).OfType<ICode>().OrderBy(c => c.Title);
        }

        /// <summary>
        /// Uses the same rule as FilterCodes, with one extra step: a script whose language spec is
        /// Any is dropped, unless a filter has already included it.
        /// </summary>
        private IEnumerable<ICode> FilterLibraryCodes(IEnumerable<ICode> codes)
        {
            return codes.Select(c =>
            {
                foreach (BrowserFilter f in m_filters)
                {
                    switch (f.TryInspectCode(c, out ICode inspected))
                    {
                        case BrowserFilterAction.Include:
                            return inspected;
                        case BrowserFilterAction.Exclude:
                            return null;
                    }
                }

                if (c.LanguageSpec == LanguageSpec.Any)
                {
                    return null;
                }

                return c;
            }).OfType<ICode>().OrderBy(c => c.Title);
        }

        /// <summary>
        /// Builds one of three menus, depending on the constructor used: add scripts to a folder,
        /// add a library per editable language, or add shared resources.
        /// </summary>
        private sealed class ProjectMenu : CommandContextMenu
        {
            private readonly IProject _project;
            private readonly ICommandWithArgs<ProjectAddItemCommandArgs> _addCmd;

            public ProjectMenu(IProject project, ProjectPath path, ICommandWithArgs<ProjectAddItemCommandArgs> addCmd)
            {
                _project = project;
                _addCmd = addCmd;

                // The separator comes first, then language entries for the languages that pass the
                // folder's language spec and can execute.
                BuildAddScriptMenus(path);
                UpdateTheme();
            }

            public ProjectMenu(IProject project, ICommandWithArgs<ProjectAddLibraryCommandArgs> addCmd)
            {
                _project = project;

                foreach (var language in RCE.EditableLanguages)
                {
                    var itm = new CommandMenuItem(string.Empty)
                    {
                        Text = string.Format(Localization.LocalizeString("Add {0} Library", 590), language.Id.GetTitle()),
                    };

                    // Each item captures its own language, so a click adds a library of that
                    // language to the captured project.
                    itm.Click += (s, e) => addCmd.Execute(new ProjectAddLibraryCommandArgs(project, language));

                    // The item keeps no image when the theme has no icon for the language.
                    if (ThemeRegistry.ActiveTheme.TryGetIcon(language.Id, out var icon, IconStyle.Default))
                    {
                        itm.Image = icon;
                    }

                    Items.Add(itm);
                }
            }
            public ProjectMenu(IProject project, ICommandWithArgs<ProjectAddResourceCommandArgs> addCmd)
            {
                _project = project;

                CommandMenuItem itm = new (addCmd.IconId)
                {
                    Text = Localization.LocalizeString("Add Shared Resource(s)", 692),
                    ToolTip = Localization.LocalizeString("Add shared resource(s) to this project", 693),
                };
                itm.Click += (s, e) => addCmd.Execute(new ProjectAddResourceCommandArgs(project));

                Items.Add(itm);
                UpdateTheme();
            }

            private void BuildAddScriptMenus(ProjectPath path)
            {
                Items.Add(new SeparatorMenuItem());

                BuildLanguageMenu(this, RhinoCode.Languages.WherePasses(path.LanguageSpec).
                    Where(l => l.Capabilities.CanExecute), language =>
                {
                    _addCmd.Execute(new ProjectAddItemCommandArgs(_project, path, language));
                }, Localization.LocalizeString("Add {0} Script(s)", 694));
            }
        }

        /// <summary>
        /// A single item that opens the storage entry built from a read-only folder's URI.
        /// </summary>
        private sealed class ProjectPathMenu : CommandContextMenu
        {
            private readonly ICommandWithArgs<CodeOpenArgs> _openCmd;
            private readonly StorageEntry _entry;

            public ProjectPathMenu(ICommandWithArgs<CodeOpenArgs> openCmd, StorageEntry entry)
            {
                _openCmd = openCmd;
                _entry = entry;

                ButtonMenuItem itm = new(){
                    Text = string.Format(Localization.LocalizeString("Open {0}", 695), entry.Title)};
                itm.Click += (s, e) => _openCmd.Execute(new CodeOpenArgs(_entry));

                Items.Add(itm);
            }
        }

        /// <summary>
        /// Two items: open, which passes the code itself, and run, which passes only the code's Id.
        /// </summary>
        private sealed class ProjectCodeMenu : CommandContextMenu
        {
            private readonly ICommandWithArgs<CodeOpenArgs> _openCmd;
            private readonly ICommandWithArgs<CodeIdArgs> _runCmd;
            private readonly ICode _code;

            public ProjectCodeMenu(
                ICommandWithArgs<CodeOpenArgs> openCmd,
                ICommandWithArgs<CodeIdArgs> runCodeCmd,
                ICode code)
            {
                _openCmd = openCmd;
                _runCmd = runCodeCmd;
                _code = code;

                ButtonMenuItem openItem = new()
                    { Text = Localization.LocalizeString("Open Script", 724) };
                openItem.Click += (s, e) => _openCmd.Execute(new CodeOpenArgs(_code));

                ButtonMenuItem runItem = new()
                    { Text = Localization.LocalizeString("Run Script", 725) };
                runItem.Click += (s, e) => _runCmd.Execute(new CodeIdArgs(_code.Id));

                Items.Add(openItem);
                Items.Add(runItem);
            }
        }

        /// <summary>
        /// A 6 by 6 filled circle drawn at the centre of the clip rectangle. Its colour is the
        /// theme's active text colour, read on each UpdateTheme.
        /// </summary>
        private sealed class ModifiedDot : BaseDrawable
        {
            private Color _color;
            private Size _size = new(6, 6);

            public ModifiedDot()
            {
                Size = _size;
            }

            public override void UpdateTheme()
            {
                base.UpdateTheme();

                _color = ThemeRegistry.ActiveTheme.ActiveTextColor;
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);

                var pt = e.ClipRectangle.AtCenter(_size);
                e.Graphics.FillEllipse(_color, pt.X, pt.Y, _size.Width, _size.Height);
            }
        }

        /// <summary>
        /// Tree row drawable that adds an error icon at the right edge for items reporting
        /// IsErrored. The icon is static and shared by all rows, and it is set by the static
        /// UpdateTheme, which hides the base one.
        /// </summary>
        private sealed class ItemDrawable : LibraryItemDrawable<BrowserTreeItem>
        {
            private static Icon s_missingIcon;

            public static new void UpdateTheme()
            {
                Theme theme = ThemeRegistry.ActiveTheme;
                LibraryItemDrawable<BrowserTreeItem>.UpdateTheme();

                if (theme.TryGetIcon("controls.error", out Icon icon, IconStyle.Default))
                {
                    s_missingIcon = icon;
                }
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                Graphics gfx = e.Graphics;
                Size sz = Size;

                // With no error icon loaded, errored items are drawn like normal ones and get no
                // tooltip.
                if (Item is IProjectItem pi && pi.IsErrored && s_missingIcon is not null)
                {
                    // Example: width 200, icon 16 wide, padding 4 gives x = 180. The row content
                    // is then drawn 176 wide, and with height 24 and a 16-high icon, y = 4.
                    var x =
                        sz.Width - s_missingIcon.Size.Width -
                        Theme.LayoutPadding;
                    var y = Convert.ToInt32((sz.Height - s_missingIcon.Height) / 2);

                    DrawItem(e, new(x - Theme.LayoutPadding, sz.Height));

                    gfx.DrawImage(s_missingIcon, x, y, s_missingIcon.Width, s_missingIcon.Height);

                    // The diagnostic message becomes the row tooltip; normal rows clear it, so a
                    // row reused for another item does not keep a stale message.
                    ToolTip = pi.Message;
                }
                else
                {
                    base.OnPaint(e);

                    ToolTip = string.Empty;
                }
            }
        }

        /// <summary>
        /// Creates an ItemDrawable per cell, bound one way to the row's item and the cell's
        /// selection state.
        /// </summary>
        private sealed class ItemCell : BaseCustomCell
        {
            protected override Control OnCreateCell(CellEventArgs args)
            {
                base.OnCreateCell(args);

                var drawable = new ItemDrawable();
                drawable.BindDataContext(c => c.Item, (BrowserTreeItem m) => m, DualBindingMode.OneWay);
                drawable.Bind(c => c.IsSelected, args, a => a.IsSelected, DualBindingMode.OneWay);

                return drawable;
            }
        }

        /// <summary>
        /// Project folder node. It takes its icon from the theme by project and path, and it
        /// becomes errored when diagnosing the path yields entries.
        /// </summary>
        private class ProjectPathItem : LibraryPathItem, IProjectItem
        {
            public bool IsLibraryPath { get; }
            public bool IsErrored { get; }
            public string Message { get; } = string.Empty;

            public ProjectPathItem(IProject project, ProjectPath path) : base(path)
            {
                if (ThemeRegistry.ActiveTheme.TryGetIcon(project, path, out var pathIcon, IconStyle.Default))
                {
                    Image = pathIcon;
                }

                Values = [Image, Title];

                if (path.TryDiagnose(out var diag))
                {
                    IsErrored = diag.Length > 0;
                    Message = diag.ToString();

                    // Children are cleared so an errored folder shows nothing beneath it.
                    Children.Clear();
                }
            }
        }

        private class ProjectRootItem : LibraryRootItem
        {
            public ProjectRootItem(IProject project) : base(project) { }
        }

        /// <summary>
        /// Project script node. Hidden scripts use the default icon style and all other exposures
        /// use the link style. Lookup tries the language spec first, then the URI.
        /// </summary>
        private class ProjectCodeItem : LibraryScriptItem, IProjectItem
        {
            public bool IsErrored { get; }
            public string Message { get; } = string.Empty;

            public ProjectCodeItem(ProjectCode code) : base(code)
            {
                IconStyle style = code.Exposure == ProjectCodeExposure.Hidden ? IconStyle.Default : IconStyle.Link;
                if (ThemeRegistry.ActiveTheme.TryGetIcon(code.LanguageSpec, out var icon, style))
                {
                    Image = icon;
                }
                else if (ThemeRegistry.ActiveTheme.TryGetIcon(Uri, out icon, style))
                {
                    Image = icon;
                }

                Values = [Image, Title];

                if (code.Exposure == ProjectCodeExposure.Legacy)
                {
                    // Only the displayed title column gets the legacy suffix; Title itself keeps
                    // the plain name.
                    Values[1] = string.Format(Localization.LocalizeString("{0} (Legacy)", 524), Title);
                }

                if (code.TryDiagnose(out var diag))
                {
                    IsErrored = diag.Length > 0;
                    Message = diag.ToString();
                }
            }
        }

        /// <summary>
        /// Base for library and library-folder nodes, carrying the owning library.
        /// </summary>
        private abstract class ProjectLibBase : LibraryPathItem<ILibraryPath>
        {
            public ILanguageLibrary Library { get; }

            public ProjectLibBase(ILanguageLibrary library, ILibraryPath path, bool expanded = false) : base(path, expanded)
            {
                Library = library;
            }

            /// <summary>
            /// Two nodes with equal paths but differently named libraries compare unequal; against
            /// other item kinds only the base comparison counts.
            /// </summary>
            public override bool Equals(ILibraryPathItem other)
            {
                bool res = base.Equals(other);
                if (other is ProjectLibBase lib)
                {
                    res &= Library.Name == lib.Library.Name;
                }

                return res;
            }
        }

        /// <summary>
        /// Fixed folder node with a relative URI built from the localized name, holding one node
        /// per project library.
        /// </summary>
        private class ProjectLibrariesItem : LibraryUriItem
        {
            public ProjectLibrariesItem() :
                base(new(Localization.LocalizeString("Libraries/", 525), UriKind.Relative), true)
            {
                if (ThemeRegistry.ActiveTheme.TryGetIcon("editor.browsers.folder.libs", out var pathIcon, IconStyle.Default))
                {
                    Image = pathIcon;
                }

                Values = new object[] { Image, Title };
            }
        }

        /// <summary>
        /// Library node built on the library's first path and titled from its base URI endpoint. A
        /// base that is known not to exist marks it errored and empties it; an undecidable base
        /// leaves it normal.
        /// </summary>
        private class ProjectLibraryItem : ProjectLibBase, IProjectItem
        {
            public bool IsErrored { get; }
            public string Message { get; } = string.Empty;
            public ProjectLibraryItem(ILanguageLibrary library) : base(library, library.GetPaths().First())
            {
                Title = library.Base.GetEndpointTitle();

                if (ThemeRegistry.ActiveTheme.TryGetIcon(library.LanguageSpec,
                    out var icon, IconStyle.Default))
                {
                    Image = icon;
                }

                Values = [Image, Title];

                if (TryUriExists(library.Base, out var exists) && !exists)
                {
                    IsErrored = true;
                    Message = Localization.LocalizeString("Library path is missing", 552);

                    Children.Clear();
                }
            }
        }

        private class ProjectLibraryPathItem : ProjectLibBase
        {
            public ProjectLibraryPathItem(ILanguageLibrary library, ILibraryPath path, bool expanded = false) : base(library, path, expanded)
            {
                if (ThemeRegistry.ActiveTheme.TryGetIcon(library, path, out var pathIcon, IconStyle.Default))
                {
                    Image = pathIcon;
                }

                Values = [Image, Title];
            }
        }

        /// <summary>
        /// Library script node, with no diagnostics.
        /// </summary>
        private class ProjectLibraryCodeItem : LibraryScriptItem
        {
            public ProjectLibraryCodeItem(ICode code) : base(code)
            {
                Values = [Image, Title];
            }

            /// <summary>
            /// Prefers the theme's language icon and otherwise falls back to the base image choice.
            /// </summary>
            protected override void SetImage(ICode code)
            {
                if (ThemeRegistry.ActiveTheme.TryGetIcon(code.LanguageSpec, out var icon,
                    IconStyle.Default))
                {
                    Image = icon;
                    return;
                }

                base.SetImage(code);
            }
        }

        /// <summary>
        /// Fixed folder node that holds one node per shared project resource.
        /// </summary>
        private class ProjectResourcesItem : LibraryUriItem
        {
            public ProjectResourcesItem() :
                base(new(Localization.LocalizeString("Shared/", 526), UriKind.Relative), true)
            {
                if (ThemeRegistry.ActiveTheme.TryGetIcon("editor.browsers.folder.data", out var pathIcon, IconStyle.Default))
                {
                    Image = pathIcon;
                }

                Values = new object[] { Image, Title };
            }
        }

        /// <summary>
        /// Resource node. Its icon is looked up by URI, then the generic file icon is used. It is
        /// marked errored when the resource's URI is known not to exist.
        /// </summary>
        private class ProjectResourceItem : BrowserTreeItem, IProjectItem
        {
            public ProjectResource Resource { get; }
            public bool IsErrored { get; }
            public string Message { get; } = string.Empty;

            public ProjectResourceItem(ProjectResource resource)
            {
                Resource = resource;
                Uri = resource.Uri;

                if (ThemeRegistry.ActiveTheme.TryGetIcon(Uri, out var icon))
                {
                    Image = icon;
                }
                else if (ThemeRegistry.ActiveTheme.TryGetIcon("files.any", out icon))
                {
                    Image = icon;
                }

                Title = resource.Title;

                Values = [Image, Title];

                if (TryUriExists(resource.Uri, out var exists) && !exists)
                {
                    IsErrored = true;
                    Message = Localization.LocalizeString("Shared item is missing", 553);

                    Children.Clear();
                }
            }
        }

        /// <summary>
        /// Shared by the folder, script, library and resource nodes so ItemDrawable can draw their
        /// error state without knowing the node kind.
        /// </summary>
        private interface IProjectItem
        {
            bool IsErrored { get; }
            string Message { get; }
        }

        /// <summary>
        /// Returns false, meaning unknown, for a null or relative URI. URIs in the RhinoCode base
        /// scheme are reported as existing without a check; any other absolute URI is asked of the
        /// storage sites.
        /// </summary>
        private static bool TryUriExists(Uri uri, out bool exists)
        {
            exists = false;

            if (uri is null || !uri.IsAbsoluteUri) return false;

            if (uri.Scheme == RhinoCode.Base.Scheme)
            {
                exists = true;
                return true;
            }

            exists = RhinoCode.StorageSites.Exists(uri);
            return true;
        }

        /// <summary>
        /// Uses only the first storage site that claims the library's base, and succeeds only when
        /// its fast query returns a mutable library.
        /// </summary>
        private static bool TryGetStoredLibrary(ILibrary library, out IStorageSiteMutableLibrary storedLib)
        {
            storedLib = null;

            if (RhinoCode.StorageSites.OfUri(library.Base).FirstOrDefault() is { } site &&
                site.QueryFast(library.Base, library.LanguageSpec) is IStorageSiteMutableLibrary mLib)
            {
                storedLib = mLib;
                return true;
            }

            return false;
        }

        private void OnTreeDoubleClick(object sender, MouseEventArgs e)
        {
            // Runs the open command with no arguments; nothing from the clicked row is handed over
            // here.
            _openItemCmd.Execute();
        }

        /// <summary>
        /// The title is the project name when a project is set and the localized default otherwise.
        /// A null isModified leaves the dot unchanged, and with no project the dot is always
        /// hidden.
        /// </summary>
        private void UpdateHeader(bool? isModified = default)
        {
            var title = Localization.LocalizeString("Project", 386);
            if (HasLibrary)
            {
                title = m_library.Identity.Name;

                if (isModified is not null)
                {
                    _modifiedDot.Visible = isModified.Value;
                }
            }
            else
            {
                _modifiedDot.Visible = false;
            }

            Title = title;
        }

        /// <summary>
        /// Any earlier grab is discarded first, so a press outside a script, or with another
        /// button, never starts a drag.
        /// </summary>
        private void OnMouseDownOnTree(object sender, MouseEventArgs args)
        {
            _grabbedPosition = null;
            _grabbedItem = null;

            if (args.Buttons == MouseButtons.Primary)
            {
                if (m_treeControl.GetCellAt(args.Location).Item is ProjectCodeItem hit)
                {
                    _grabbedPosition = args.Location;
                    _grabbedItem = hit;
                }
            }
        }

        private void OnMouseUpOnTree(object sender, MouseEventArgs e)
        {
            _grabbedPosition = null;
            _grabbedItem = null;
        }

        /// <summary>
        /// Updates the tooltip on every move, then may start a drag. The tooltip shows the row's
        /// absolute URI, or its relative URI resolved against the project base. Off a row, it falls
        /// back to the project's storage URI, or else it is cleared.
        /// </summary>
        private void OnMouseMoveOnTree(object sender, MouseEventArgs args)
        {
            base.OnMouseMove(args);

            BrowserTreeItem hit = m_treeControl.GetCellAt(args.Location).Item as BrowserTreeItem;
            if (hit is not null && hit.Uri is not null)
            {
                if (hit.Uri.IsAbsoluteUri)
                {
                    SetTooltip(hit.Uri);
                }
                else
                {
                    SetTooltip(new(m_library.Base, hit.Uri));
                }
            }
            else if (Library.HasStorage)
            {
                SetTooltip(Library.Storage.Uri);
            }
            else
            {
                ClearTooltip();
            }

            // Example: a press at (10,10) and a move to (13,14) is 5 away, so nothing happens; at
            // (16,10) it is 6 and the drag starts.
            if (!_grabbedPosition.HasValue ||
                _grabbedPosition.Value.Distance(args.Location) < GRAB_OFFSET) return;

            if (_grabbedItem.Code.Uri is Uri uri)
            {
                // The drag carries the script URI, plus the open command's ID as text.
                DataObject dataObject = new()
                {
                    Uris = [uri],
                    Text = _openItemCmd.ID,
                };
                m_treeControl.DoDragDrop(dataObject, DragEffects.Move);
            }

            // The grab is cleared even when the script has no URI, so each press starts at most
            // one drag.
            _grabbedPosition = null;
            _grabbedItem = null;
        }

        /// <summary>
        /// Turns project events on for a project being shown; a null project returns false, which
        /// keeps the tray disabled.
        /// </summary>
        private static bool AdoptProject(IProject project)
        {
            if (project is null) return false;

            project.Events = true;

            return true;
        }

        /// <summary>
        /// Turns events off for a project no longer shown; a null project is accepted and the
        /// result is always true.
        /// </summary>
        private static bool DropProject(IProject project)
        {
            if (project is null)
                return true;

            project.Events = false;

            return true;
        }

        /// <summary>
        /// Removes the tree handlers added in the constructor before base disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_treeControl.MouseDoubleClick -= OnTreeDoubleClick;

                m_treeControl.MouseDown -= OnMouseDownOnTree;
                m_treeControl.MouseUp -= OnMouseUpOnTree;
                m_treeControl.MouseMove -= OnMouseMoveOnTree;
            }
            base.Dispose(disposing);
        }
    }
}
