/*
 * Builds the editor's side browser: a vertical tab strip beside a panel that shows one of six
 * trays. A click on a tab raises TrayChanged, which runs that tray's toggle command. A press on
 * the tab that is already selected raises Toggled, which runs the browser toggle command. Editor
 * state flows back through UpdateState, which picks the tray to show and shows or hides the
 * project tab to match the project; TrayChanged is detached while tabs are selected from code. An
 * embedded editor has no explorer tab and starts on templates.
 */
using System.Linq;

using Rhino.UI.Internal.TabPanels;

using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Editor.Commands;
using RhinoCodeEditor.Editor.Controls;
using RhinoCodeEditor.Editor.Panels.Browsers;
using RhinoCodeEditor.Editor.Panels.Splitters;

using Eto.Forms;

namespace RhinoCodeEditor.Editor.Panels
{
  /// <summary>
  /// Parent panel for the <see cref="ExplorerTray"/>, <see cref="ProjectTray"/>,
  /// <see cref="SearchTray"/> and the <see cref="HelpTray"/>.
  /// </summary>
  internal class BrowserPanel :
    BasePanelSplitterTabTray<BrowserPanel.BrowsersTabTray>,
    IOptionsControl,
    IStatedControl,
    IPanelSplitterTabTray
  {
    /// <summary>
    /// Holds one tray at a time as its Content; SetActiveTray swaps it, and the ActiveTray getter
    /// reads the tray type back from it.
    /// </summary>
    private readonly Panel _activeTray;

    /// <summary>
    /// Looked up once from the active commands; OnTrayBarToggled runs this one and OnTrayBarChanged
    /// runs the per-tray commands below.
    /// </summary>
    private readonly ToggleBrowserCommand           _toggleBrowserCommand;
    private readonly ToggleProjectTrayCommand       _toggleProjectCommand;
    private readonly ToggleExplorerTrayCommand      _toggleExplorerCommand;
    private readonly ToggleSearchTrayCommand        _toggleSearchCommand;
    private readonly ToggleTemplatesTrayCommand     _toggleTemplatesCommand;
    private readonly ToggleExamplesTrayCommand      _toggleExamplesCommand;
    private readonly ToggleHelpTrayCommand          _toggleHelpCommand;

    /// <summary>
    /// Group name shared by AddGroupTab and every ToggleTabGroup call, so the project tab can be
    /// hidden and shown as a group.
    /// </summary>
    private const string PROJECT_TAB_GROUP = "project";

    /// <summary>
    /// Tab panel for the left side.
    /// </summary>
    public override BrowsersTabTray TrayBar { get; }

    /// <summary>
    /// Explorer browser tab of this editor.
    /// </summary>
    public ExplorerTray Explorer { get; }

    /// <summary>
    /// The library templates to start from.
    /// </summary>
    public TemplatesTray Templates { get; }

    /// <summary>
    /// The library examples.
    /// </summary>
    public ExamplesTray Examples { get; }

    /// <summary>
    /// The project browser that is related to the code editor.
    /// </summary>
    public ProjectTray Project { get; }

    /// <summary>
    /// Search browser e.g. online search.
    /// </summary>
    public SearchTray Search { get; }

    /// <summary>
    /// Help browser related to the code editor and the syntax conventions
    /// of the [current] programming language.
    /// </summary>
    public HelpTray Help { get; }

    /// <summary>
    /// True if this browser is embedded, in which case the explorer
    /// tray can not be activated.
    /// </summary>
    public bool Embedded { get; }

    /// <summary>
    /// The browser: its tab strip beside the selected tray. An embedded editor has no explorer
    /// tab; the project tab shows while a project is open.
    /// </summary>
    public BrowserPanel(RCE rce)
    {
      Embedded = rce.LaunchOptions.Embedded;
      var commands = rce.ActiveCommands;

      _toggleBrowserCommand = commands.Find<ToggleBrowserCommand>();
      _toggleProjectCommand = commands.Find<ToggleProjectTrayCommand>();
      _toggleExplorerCommand = commands.Find<ToggleExplorerTrayCommand>();
      _toggleSearchCommand = commands.Find<ToggleSearchTrayCommand>();
      _toggleTemplatesCommand = commands.Find<ToggleTemplatesTrayCommand>();
      _toggleExamplesCommand = commands.Find<ToggleExamplesTrayCommand>();
      _toggleHelpCommand = commands.Find<ToggleHelpTrayCommand>();

      Project = new ProjectTray(rce);
      Explorer = new ExplorerTray(rce, !Embedded);
      Search = new SearchTray(rce);
      Templates = new TemplatesTray(rce, !Embedded);
      Examples = new ExamplesTray(rce);
      Help = new HelpTray(rce);

      TrayBar = new BrowsersTabTray();
      // The project tab is added as a group tab so SetActiveTray can show it only while a project
      // is open.
      TrayBar.AddGroupTab(BrowsersTray.Project, Project.Title, "editor.project", PROJECT_TAB_GROUP);
      if (!Embedded)
        TrayBar.AddTab(BrowsersTray.Explorer, Explorer.Title, "editor.explorer");
      TrayBar.AddTab(BrowsersTray.Search, Search.Title, "editor.search");
      TrayBar.AddTab(BrowsersTray.Templates, Templates.Title, "editor.templates");
      TrayBar.AddTab(BrowsersTray.Examples, Examples.Title, "editor.examples");
      TrayBar.AddTab(BrowsersTray.Help, Help.Title, "editor.help");

      // The initial content and the initial tab selection name the same tray, so the strip and the
      // ActiveTray getter agree from the start.
      _activeTray = new Panel { Content = Embedded ? Templates : Explorer };
      TrayBar.SelectedTray = Embedded ? BrowsersTray.Templates : BrowsersTray.Explorer;

      // One row that fills the height: the tray bar keeps its own width and the active tray's cell
      // takes the rest.
      Content = new TableLayout
      {
        Rows =
        {
          new TableRow(new TableCell(TrayBar), new TableCell(_activeTray, true)) { ScaleHeight = true },
        },
      };

      // Subscribed only after the initial selection above, so building the panel executes no
      // toggle command.
      TrayBar.TrayChanged += OnTrayBarChanged;
      TrayBar.Toggled += OnTrayBarToggled;
    }

    #region RCE Panel Options
    OptionsScope IOptionsControl.OptionsScope { get; } = OptionsScope.LayoutOptions;
    void IOptionsControl.UpdateOptions(RCE rce)
    {
      TrayBar.Compact = rce.ActiveOptions.CompactBrowser;
    }
    #endregion

    #region Editor State
    StateScope IStatedControl.StateScope { get; } = StateScope.AnyEditor;
    void IStatedControl.UpdateState(RCE rce)
    {
      var state = rce.ActiveState;

      // The strip and the panel are disabled while the current state is the enum's default value,
      // and enabled in any other state.
      if (state.CurrentState == default(EditorState))
      {
        TrayBar.Enabled = false;
        Enabled = false;
      }
      else
      {
        TrayBar.Enabled = true;
        Enabled = true;
      }

      // The tray is re-synced only when this change reports a new active browser, so other state
      // updates keep the user's selection.
      if (state.CurrentChange.ActiveBrowserChanged)
        SetActiveTray(state);
    }
    #endregion

    public override void UpdateStyle(RCE rce)
    {
      base.UpdateStyle(rce);
      TrayBar.UpdateTheme();
    }

    #region Tray Access

    public BrowsersTray ActiveTray
    {
      // Falls back to Explorer when the content is not a BaseBrowserTray.
      get => (_activeTray.Content as BaseBrowserTray)?.TrayType ?? BrowsersTray.Explorer;
      private set
      {
        if (!CanActivateTray(value)) return;
        // TrayChanged is detached while the tab is selected from code; otherwise the selection
        // would execute the toggle command for the same tray again.
        TrayBar.TrayChanged -= OnTrayBarChanged;
        if (value == BrowsersTray.Project)
          TrayBar.ToggleTabGroup(PROJECT_TAB_GROUP, true);
        TrayBar.SelectedTray = value;
        SetActiveTray(value);
        TrayBar.TrayChanged += OnTrayBarChanged;
      }
    }

    /// <summary>
    /// Every tray may be activated except Explorer on an embedded editor.
    /// </summary>
    public bool CanActivateTray(BrowsersTray tray) => tray != BrowsersTray.Explorer || !Embedded;

    /// <summary>
    /// The project group follows HasProject, and a request for Project with no project falls back
    /// to Explorer. Example: embedded, ActiveBrowser Project, no project gives Explorer; the
    /// ActiveTray setter rejects that, so the current tray stays.
    /// </summary>
    private void SetActiveTray(IState state)
    {
      var activeBrowser = state.ActiveBrowser;

      // Detached so that any selection change caused by toggling the project group runs no toggle
      // command.
      TrayBar.TrayChanged -= OnTrayBarChanged;
      TrayBar.ToggleTabGroup(PROJECT_TAB_GROUP, state.HasProject);
      TrayBar.TrayChanged += OnTrayBarChanged;

      if (activeBrowser == BrowsersTray.Project)
      {
        if (state.HasProject)
          ActiveTray = activeBrowser;
        else
          ActiveTray = BrowsersTray.Explorer;
      }
      else
        ActiveTray = activeBrowser;
    }

    /// <summary>
    /// Only swaps the content panel; tray values without a case return and leave the current tray
    /// in place.
    /// </summary>
    private void SetActiveTray(BrowsersTray tray)
    {
      switch (tray)
      {
        default: return;
        case BrowsersTray.Project:
          _activeTray.Content = Project;
          break;
        case BrowsersTray.Explorer:
          _activeTray.Content = Explorer;
          break;
        case BrowsersTray.Search:
          _activeTray.Content = Search;
          break;
        case BrowsersTray.Templates:
          _activeTray.Content = Templates;
          break;
        case BrowsersTray.Examples:
          _activeTray.Content = Examples;
          break;
        case BrowsersTray.Help:
          _activeTray.Content = Help;
          break;
      }
    }
    #endregion

    #region Tray Events

    /// <summary>
    /// Runs the toggle command of the tray the user selected, with an argument of true in every
    /// case; tray values without a case do nothing.
    /// </summary>
    private void OnTrayBarChanged(BrowsersTray tray)
    {
      switch (tray)
      {
        default: return;
        case BrowsersTray.Project:
          _toggleProjectCommand.Execute(new EditorLayoutToggleArgs(true));
          break;
        case BrowsersTray.Explorer:
          _toggleExplorerCommand.Execute(new EditorLayoutToggleArgs(true));
          break;
        case BrowsersTray.Search:
          _toggleSearchCommand.Execute(new EditorLayoutToggleArgs(true));
          break;
        case BrowsersTray.Templates:
          _toggleTemplatesCommand.Execute(new EditorLayoutToggleArgs(true));
          break;
        case BrowsersTray.Examples:
          _toggleExamplesCommand.Execute(new EditorLayoutToggleArgs(true));
          break;
        case BrowsersTray.Help:
          _toggleHelpCommand.Execute(new EditorLayoutToggleArgs(true));
          break;
      }
    }

    /// <summary>
    /// Raised by a press that leaves the selection unchanged, so a second click on the shown tab
    /// toggles the whole browser.
    /// </summary>
    private void OnTrayBarToggled(BrowsersTray tray)
    {
      _toggleBrowserCommand.Execute();
    }

    #endregion

    #region IDispose

    /// <summary>
    /// The handlers are removed before the strip is disposed. Only one tray is the content of
    /// _activeTray at a time, so all six are disposed here explicitly.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        TrayBar.TrayChanged -= OnTrayBarChanged;
        TrayBar.Toggled     -= OnTrayBarToggled;
        TrayBar.Dispose();

        Explorer.Dispose();
        Templates.Dispose();
        Examples.Dispose();
        Project.Dispose();
        Search.Dispose();
        Help.Dispose();
      }

      base.Dispose(disposing);
    }
    #endregion

    /// <summary>
    /// Tab panel control that stores the <see cref="BrowsersTray"/> enum values
    /// as every <see cref="TabControlItem"/> to provide a reference to the actual
    /// tab tray that the item associates with.
    /// </summary>
    public class BrowsersTabTray : TabTray
    {
      /// <summary>
      /// Toggled fires when a mouse press leaves the selection as it was; TrayChanged fires on
      /// every change of the selected item, including changes made from code.
      /// </summary>
      public event BrowsersTrayChanged Toggled;
      public event BrowsersTrayChanged TrayChanged;

      public BrowsersTray? SelectedTray
      {
        get => (SelectedItem as BrowsersTab)?.Tray;
        set
        {
          // A value with no tab, such as Explorer on an embedded editor, or null, is ignored and
          // the selection stays.
          var tab = Items.OfType<BrowsersTab>().FirstOrDefault(t => t.Tray == value);
          if (tab is not null)
            SelectedItem = tab;
        }
      }

      public BrowsersTabTray()
      {
        DockLocation = ControlBarDockLocation.Left & ~ControlBarDockLocation.Bottom;
      }

      public void AddTab(BrowsersTray tray, string title, string iconId)
        => AddTab(new BrowsersTab(tray, title, iconId));

      public void AddGroupTab(BrowsersTray tray, string title, string iconId, string group)
        => AddTab(new BrowsersTab(tray, title, iconId) { Group = group });

      protected override void OnMouseDown(MouseEventArgs e)
      {
        // The selection is read before and after the base handler, so a press on the already
        // selected tab can be told apart from a change of tab.
        var selected = SelectedTray;

        base.OnMouseDown(e);

        var newSelection = SelectedTray;
        if (selected == newSelection)
          if (SelectedItem is BrowsersTab tab)
            Toggled?.Invoke(tab.Tray);
      }

      protected override void OnSelectedItemChanged()
      {
        // Reports the tray of the newly selected tab; selecting an item of another type raises
        // nothing.
        base.OnSelectedItemChanged();
        if (SelectedItem is BrowsersTab tab)
          TrayChanged?.Invoke(tab.Tray);
      }

      private class BrowsersTab : Tab
      {
        public BrowsersTray Tray { get; }

        public BrowsersTab(BrowsersTray tray, string title, string iconId) : base(title, iconId)
        {
          Tray = tray;
        }
      }
    }
  }
}
