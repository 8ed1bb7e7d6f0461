/*
 * Hosts the editor's console: a bottom tab strip over one content panel that shows the selected
 * tray, which is the terminal, problems, breakpoints, variables, watch, call stack or help card
 * tray. Options and state updates from the editor drive which tabs are visible, highlighted or
 * enabled, and which debug data each tray shows. A tab picked by the user runs the matching toggle
 * command, while a tray chosen from code is applied with the tab strip's change event detached so
 * that no command runs. Clicking the tab that is already selected raises a separate event that
 * toggles the whole console.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Eto.Drawing;
using Eto.Forms;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Languages;

using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Editor.Panels.Consoles;
using RhinoCodeEditor.Editor.Panels.Splitters;
using RhinoCodeEditor.Themes;
using RhinoCodeEditor.Editor.Commands;

namespace RhinoCodeEditor.Editor.Panels
{
  #region panel
  /// <summary> An editor side panel view for <see cref="Rhino.Runtime.Code.IExecState"/> console state information, user and debug-mode. </summary>
  internal class ConsolePanel : BasePanelSplitterTabTray<ConsolePanel.ConsolesTabTray>, IOptionsControl, IStatedControl, IPanelSplitterTabTray
  {
    #region fields
    /// <summary>
    /// Holds the content of the currently shown tray, and the ActiveTray getter reads its type back
    /// from here, so its content must always be one of the trays created in the constructor.
    /// </summary>
    private readonly Panel _activeTray;
    private readonly ToggleConsoleCommand _toggleConsoleCommand;
    private readonly ToggleTerminalTrayCommand _toggleTerminalTrayCommand;
    private readonly ToggleDiagnosticsTrayCommand _toggleDiagsTrayCommand;
    private readonly ToggleDebuggerBreakpointsTrayCommand _toggleDebugBreakpointsTrayCommand;
    private readonly ToggleDebuggerVariablesTrayCommand _toggleDebugVarsTrayCommand;
    private readonly ToggleDebuggerVariableWatchTrayCommand _toggleDebugVarWatchTrayCommand;
    private readonly ToggleDebuggerCallStackTrayCommand _toggleDebugCallStackTrayCommand;
    private readonly ToggleHelpCardTrayCommand _toggleHelpCardTrayCommand;

    /// <summary>
    /// Group names passed to ToggleTabGroup, which shows or hides every tab added with AddGroupTab
    /// under that name at once.
    /// </summary>
    private const string DEBUG_TAB_GROUP = "debug";
    private const string HELP_TAB_GROUP = "help";
    #endregion

    #region properties
    /// <inheritdoc/>
    public override ConsolesTabTray TrayBar { get; }

    public TerminalTray Terminal { get; private set; }

    public DiagnosticsTray Diagnostics { get; private set; }

    public BreakpointsTray Breakpoints { get; private set; }

    public VariablesTray Variables { get; private set; }

    public VariableWatchTray VariableWatch { get; private set; }

    public CallStackTray CallStack { get; private set; }

    public HelpCardTray HelpCard { get; private set; }

    /// <summary> The <see cref="ConsoleTray"/> that is currently shown in the panel. </summary>
    public ConsoleTray ActiveTray
      {
      // Casts the panel content to BaseConsoleTray, so this only works while SetActiveTray has
      // placed one of the tray objects there.
      get => ((BaseConsoleTray)_activeTray.Content).TrayType;
      private set
        {
        // TrayChanged is detached while the tab is selected, so a selection made from code never
        // runs the toggle commands in OnTrayBarChanged; only clicks do.
        TrayBar.TrayChanged -= OnTrayBarChanged;
        TrayBar.SelectedTray = value;
        SetActiveTray(value);
        TrayBar.TrayChanged += OnTrayBarChanged;
        }
      }
    #endregion

    /// <summary>
    /// The console: its tab strip over the selected tray. The terminal and problems tabs come
    /// first; the debugger and help card tabs show with their groups.
    /// </summary>
    public ConsolePanel(RCE rce)
      {
      // The tray toggle commands are looked up once here and then executed from the tab strip
      // event handlers.
      var commands = rce.ActiveCommands;
      var options = rce.LaunchOptions;

      _toggleConsoleCommand = commands.Find<ToggleConsoleCommand>();
      _toggleTerminalTrayCommand = commands.Find<ToggleTerminalTrayCommand>();
      _toggleDiagsTrayCommand = commands.Find<ToggleDiagnosticsTrayCommand>();
      _toggleDebugBreakpointsTrayCommand = commands.Find<ToggleDebuggerBreakpointsTrayCommand>();
      _toggleDebugVarsTrayCommand = commands.Find<ToggleDebuggerVariablesTrayCommand>();
      _toggleDebugVarWatchTrayCommand = commands.Find<ToggleDebuggerVariableWatchTrayCommand>();
      _toggleDebugCallStackTrayCommand = commands.Find<ToggleDebuggerCallStackTrayCommand>();
      _toggleHelpCardTrayCommand = commands.Find<ToggleHelpCardTrayCommand>();

      Terminal = new TerminalTray(commands, options);
      Diagnostics = new DiagnosticsTray(commands, options);
      Breakpoints = new BreakpointsTray(commands, options);
      Variables = new VariablesTray(commands, options);
      VariableWatch = new VariableWatchTray(commands, options);
      CallStack = new CallStackTray(commands, options);
      HelpCard = new HelpCardTray(commands, options);

      TrayBar = new ConsolesTabTray();
      // The order of these AddTab calls fixes the tab indices used later: the terminal is index 0
      // and the problems tab is index 1 for HighlightTab and HighlightTabError.
      TrayBar.AddTab(ConsoleTray.Terminal, Terminal.Title, "editor.terminal", "editor.terminal.error");
      TrayBar.AddTab(ConsoleTray.Diagnostics, Diagnostics.Title, "editor.diagnostics", "editor.diagnostics.error");
      TrayBar.AddGroupTab(ConsoleTray.Breakpoints, Breakpoints.Title, "editor.breakpoints", DEBUG_TAB_GROUP);
      TrayBar.AddGroupTab(ConsoleTray.Variables, Variables.Title, "editor.variables", DEBUG_TAB_GROUP);
      TrayBar.AddGroupTab(ConsoleTray.Watch, VariableWatch.Title, "editor.watch", DEBUG_TAB_GROUP);
      TrayBar.AddGroupTab(ConsoleTray.CallStack, CallStack.Title, "editor.callStack", DEBUG_TAB_GROUP);
      TrayBar.AddGroupTab(ConsoleTray.HelpCard, HelpCard.Title, "editor.helpCard", HELP_TAB_GROUP);

      // The terminal is placed and selected before TrayChanged is subscribed below, so building
      // the panel runs no toggle command.
      _activeTray = new Panel { Content = Terminal };
      TrayBar.SelectedTray = ConsoleTray.Terminal;

      Content = new TableLayout
        {
        Rows =
          {
          TrayBar,
          new TableRow(new TableCell(_activeTray, true)) { ScaleHeight = true },
          },
        };

      TrayBar.TrayChanged += OnTrayBarChanged;
      TrayBar.Toggled += OnTrayBarToggled;
      }

    #region options
    OptionsScope IOptionsControl.OptionsScope { get; } = OptionsScope.Any;

    void IOptionsControl.UpdateOptions(RCE rce)
      {
      // Rebuilds the problems list under the current diagnose options, then refreshes the count
      // shown in the tab title.
      Diagnostics.Reset(rce.ActiveOptions.GetEditorOptions().DiagnoseOptions);
      UpdateDiagnosticsCount();
      // The compact look of the tab strip is changed only when layout options changed in this
      // update, so other option changes leave it as it is.
      if (rce.ActiveOptions.CurrentChange.LayoutOptionsChanged)
        TrayBar.Compact = rce.ActiveOptions.CompactConsole;
      }
    #endregion

    #region view
    StateScope IStatedControl.StateScope { get; } = StateScope.Any;

    void IStatedControl.UpdateState(RCE rce)
      {
      var state = rce.ActiveState;
      var change = state.CurrentChange;
      var stateCode = state.ActiveCode;

      // Sets up the trays for the current editor state first; the checks after the switch then
      // apply the individual changes that this update reports.
      switch (state.CurrentState)
        {
        case EditorState.Initializing:
        case EditorState.Idling:
          // With no code to work on, the tab strip is disabled and its highlights, the debug tabs
          // and every view except the help card are cleared, and the terminal is selected.
          TrayBar.Enabled = false;
          TrayBar.HighlightTab(0, false);
          TrayBar.HighlightTab(1, false);
          TrayBar.ToggleTabGroup(DEBUG_TAB_GROUP, false);
          ActiveTray = ConsoleTray.Terminal;
          Terminal.ClearView();
          Diagnostics.ClearView();
          ResetDebugTrays();
          break;

        case EditorState.EditingCode:
          var code = stateCode.Code;
          TrayBar.Enabled = true;
          // The terminal tab is highlighted whenever its text area has any text, and the debug
          // tabs are shown only for code that can be debugged.
          TrayBar.HighlightTab(0, Terminal.TextArea.HasText);
          TrayBar.ToggleTabGroup(DEBUG_TAB_GROUP, code.CanDebug);

          // The problems list is rebuilt only when another code became active or its diagnostics
          // changed, not on every state update.
          if (change.ActiveCodeChanged || change.Code.DiagnosticsChanged)
            {
            Diagnostics.Set(code.Diagnostics, rce.ActiveOptions.GetEditorOptions().DiagnoseOptions);
            // Any Error severity diagnostic gives the problems tab the error look; otherwise it is
            // just highlighted when at least one item is listed.
            if (code.Diagnostics.Any(d => d.Severity == DiagnosticSeverity.Error))
              TrayBar.HighlightTabError(1, true);
            else
              TrayBar.HighlightTab(1, Diagnostics.Count > 0);

            // On a switch to other code, the debug trays are first rebound to that code before
            // UpdateDebugTrays applies the debugger change.
            if (change.ActiveCodeChanged && code.HasDebugControls)
              SwapDebugTrays(state, stateCode);
            }

          if (code.HasDebugControls)
            UpdateDebugTrays(state, state.CurrentChange, stateCode);

          if (change.PreviewChanged)
            {
            // A card is looked up only when a help library is selected; a card that the help card
            // tray can show selects that tray and makes the console visible.
            var library = rce.Browser.Help.GetSelectedLibrary();
            var card = library is null ? null : rce.Browser.Help.GetSelectedCard();
            if (card is not null && HelpCard.CanShowCard(card))
              {
              TrayBar.ToggleTabGroup(HELP_TAB_GROUP, true);
              ActiveTray = ConsoleTray.HelpCard;
              HelpCard.ShowCard(library, card);
              rce.ActiveOptions.ShowConsole = true;
              }
            else
              {
              // Without a showable card the help tab is hidden and emptied, and if it was on
              // screen the terminal takes its place.
              TrayBar.ToggleTabGroup(HELP_TAB_GROUP, false);
              HelpCard.ClearView();
              if (ActiveTray == ConsoleTray.HelpCard)
                ActiveTray = ConsoleTray.Terminal;
              }
            }

          // debug trays only stay active when the code has debug results
          if (ActiveTray >= ConsoleTray.Variables && ActiveTray != ConsoleTray.HelpCard)
            {
            // For example, code without debug controls gives a run count of 0, so hasRuns is false
            // and the terminal is selected. The test above covers the trays from Variables onward
            // in the ConsoleTray ordering, except the help card.
            bool hasRuns = code.CanDebug && (code.DebugControls?.Results.GetRunCount() ?? 0) != 0;
            if (!hasRuns)
              ActiveTray = ConsoleTray.Terminal;
            }
          break;

        case EditorState.DebuggingCode:
          TrayBar.Enabled = true;
          // The variables tray is brought forward only when the debugger has just attached, so a
          // tray the user picks during a debug session stays selected on later pauses.
          if (change.Code.DebuggerChange == DebuggerStateChange.Attached)
            ActiveTray = ConsoleTray.Variables;
          TrayBar.ToggleTabGroup(DEBUG_TAB_GROUP, true);
          UpdateDebugTrays(state, change, stateCode);
          break;

        default:
          TrayBar.Enabled = true;
          break;
        }

      // Runs after the switch so the problems tab title matches the list on every state change.
      UpdateDiagnosticsCount();

      // The progress indicator starts only when the language supports diagnosis and the editor
      // options for that language have diagnostics turned on; an unset option counts as off.
      if (change.Code.DiagnosticsReset)
        {
        var resetCode = stateCode?.Code;
        var support = resetCode?.Language.Support;
        if (support is not null
              && support.Capabilities.CanDiagnose
              && rce.ActiveOptions.GetEditorOptions((LanguageSpec)resetCode.Language.Id).Diagnostics.GetValueOrDefault())
          Diagnostics.BeginDiagnoseProgress();
        }

      // Applies the console that the editor state asks for; SetActiveTray returns early when that
      // tray is already shown.
      if (change.ActiveConsoleChanged)
        SetActiveTray(state);

      if (change.ActiveExecFrameChanged)
        {
        var frameCode = stateCode?.Code;
        // The frame is read only when there is active code, because both trays need the code
        // together with the frame.
        var frame = frameCode is null ? null : state.ActiveExecFrame;
        if (frame is not null)
          {
          Variables.View(frameCode, frame);
          VariableWatch.View(frameCode, frame);
          }
        else
          {
          Variables.ClearView();
          VariableWatch.ClearView();
          }
        }

      // Shows or hides private scope variables in both variable trays and refreshes how context
      // locks appear in the call stack.
      if (change.DebuggerViewChanged)
        {
        var viewCode = stateCode?.Code;
        if (viewCode is not null)
          {
          Variables.View(viewCode, state.ShowPrivateScopeVariables);
          VariableWatch.View(viewCode, state.ShowPrivateScopeVariables);
          CallStack.RefreshLocksVisibility(state.ShowContextLocks);
          }
        }

      if (change.Code.DebuggerLockedContextsChange && stateCode is not null)
        CallStack.DebugView.RefreshLocks(stateCode.LockedContexts, state.ShowContextLocks);

      // The terminal shows the error only for a run error notification of the platform error kind
      // whose exception is an ExecuteException.
      if (state.ActiveNotification is RunErrorNotification notification
            && notification.NotificationKind == ControlTrayMessageKind.PlatformError
            && notification.Exception is ExecuteException error)
        Terminal.ShowError(error);
      }
    #endregion

    #region theme
    /// <inheritdoc/>
    public override void UpdateStyle(RCE rce)
      {
      // The base style is applied first, then each tray, and the tab strip theme last so that its
      // icons use the active theme.
      base.UpdateStyle(rce);
      Terminal.UpdateStyle(rce);
      Diagnostics.UpdateStyle(rce);
      Breakpoints.UpdateStyle(rce);
      Variables.UpdateStyle(rce);
      VariableWatch.UpdateStyle(rce);
      CallStack.UpdateStyle(rce);
      HelpCard.UpdateStyle(rce);
      TrayBar.UpdateTheme();
      }
    #endregion

    #region methods
    /// <summary> Clears the terminal tray and updates its tab highlight. </summary>
    public void ResetTerminal()
      {
      // The tab highlight is read again after clearing so it follows whether the text area still
      // has text.
      Terminal.ClearView();
      TrayBar.HighlightTab(0, Terminal.TextArea.HasText);
      }

    /// <summary>
    /// Goes through the ActiveTray setter only when the state asks for a different tray, so the tab
    /// selection and content are not set again for no change.
    /// </summary>
    private void SetActiveTray(IState state)
      {
      var tray = state.ActiveConsole;
      if (tray != ActiveTray)
        ActiveTray = tray;
      }

    /// <summary>
    /// Replaces the content panel with the tray object matching the value; a value with no case
    /// leaves the current content in place.
    /// </summary>
    private void SetActiveTray(ConsoleTray tray)
      {
      switch (tray)
        {
        case ConsoleTray.Terminal:
          _activeTray.Content = Terminal;
          break;
        case ConsoleTray.Diagnostics:
          _activeTray.Content = Diagnostics;
          break;
        case ConsoleTray.Breakpoints:
          _activeTray.Content = Breakpoints;
          break;
        case ConsoleTray.Variables:
          _activeTray.Content = Variables;
          break;
        case ConsoleTray.Watch:
          _activeTray.Content = VariableWatch;
          break;
        case ConsoleTray.CallStack:
          _activeTray.Content = CallStack;
          break;
        case ConsoleTray.HelpCard:
          _activeTray.Content = HelpCard;
          break;
        }
      }

    /// <summary>
    /// Runs only for a change made by the user, because the ActiveTray setter detaches this
    /// handler; each case runs the toggle command of the chosen tray with a true argument.
    /// </summary>
    private void OnTrayBarChanged(ConsoleTray tray)
      {
      switch (tray)
        {
        case ConsoleTray.Terminal:
          _toggleTerminalTrayCommand.Execute(new EditorLayoutToggleArgs(true));
          break;
        case ConsoleTray.Diagnostics:
          _toggleDiagsTrayCommand.Execute(new EditorLayoutToggleArgs(true));
          break;
        case ConsoleTray.Breakpoints:
          _toggleDebugBreakpointsTrayCommand.Execute(new EditorLayoutToggleArgs(true));
          break;
        case ConsoleTray.Variables:
          _toggleDebugVarsTrayCommand.Execute(new EditorLayoutToggleArgs(true));
          break;
        case ConsoleTray.Watch:
          _toggleDebugVarWatchTrayCommand.Execute(new EditorLayoutToggleArgs(true));
          break;
        case ConsoleTray.CallStack:
          _toggleDebugCallStackTrayCommand.Execute(new EditorLayoutToggleArgs(true));
          break;
        case ConsoleTray.HelpCard:
          _toggleHelpCardTrayCommand.Execute(new EditorLayoutToggleArgs(true));
          break;
        }
      }

    /// <summary>
    /// Raised when the already selected tab is clicked again; which tab it was does not matter, as
    /// the console command toggles the whole panel.
    /// </summary>
    private void OnTrayBarToggled(ConsoleTray tray)
      {
      _toggleConsoleCommand.Execute();
      }

    /// <summary>
    /// Rebinds the four debug trays to the active code, including the call stack's locked contexts
    /// and the current choice on showing locks.
    /// </summary>
    private void SwapDebugTrays(IState state, IStateCode stateCode)
      {
      var code = stateCode.Code;
      Breakpoints.View(code);
      Variables.View(code);
      VariableWatch.View(code);
      CallStack.View(code, stateCode.LockedContexts, state.ShowContextLocks);
      }

    private void UpdateDiagnosticsCount()
      {
      // For example, with three problems listed the tab title becomes the tray title followed by "
      // (3)", and with none it is the bare title.
      if (Diagnostics.Count > 0)
        TrayBar.SetTabTitle(ConsoleTray.Diagnostics, Diagnostics.Title + string.Format(" ({0})", Diagnostics.Count));
      else
        TrayBar.SetTabTitle(ConsoleTray.Diagnostics, Diagnostics.Title);
      }

    private void UpdateDebugTrays(IState state, IStateChange change, IStateCode stateCode)
      {
      var code = stateCode.Code;
      // Each change type below returns early, so a breakpoint change takes priority over a watch
      // expression change and both take priority over a debugger attach, pause, detach or reset in
      // the same update.
      if (change.Code.DebuggerBreakpointsChanged)
        {
        Breakpoints.View(code);
        return;
        }

      if (change.Code.DebuggerExpressionsChanged)
        {
        VariableWatch.View(code);
        return;
        }

      // Attach, pause and detach are passed to each of the four debug trays; reset rebinds them in
      // the same way as SwapDebugTrays.
      switch (change.Code.DebuggerChange)
        {
        case DebuggerStateChange.Attached:
          Breakpoints.OnDebugStarted(code);
          Variables.OnDebugStarted(code);
          VariableWatch.OnDebugStarted(code);
          CallStack.OnDebugStarted(code);
          break;

        case DebuggerStateChange.Paused:
          Breakpoints.OnDebugUpdated(code);
          Variables.OnDebugUpdated(code);
          VariableWatch.OnDebugUpdated(code);
          CallStack.OnDebugUpdated(code, stateCode.LockedContexts, state.ShowContextLocks);
          break;

        case DebuggerStateChange.Detached:
          Breakpoints.OnDebugStopped(code);
          Variables.OnDebugStopped(code);
          VariableWatch.OnDebugStopped(code);
          CallStack.OnDebugStopped(code);
          break;

        case DebuggerStateChange.Reset:
          Breakpoints.View(code);
          Variables.View(code);
          VariableWatch.View(code);
          CallStack.View(code, stateCode.LockedContexts, state.ShowContextLocks);
          break;
        }
      }

    /// <summary>
    /// Empties the four debug trays when no code is being edited; the help card is cleared
    /// separately.
    /// </summary>
    private void ResetDebugTrays()
      {
      Breakpoints.ClearView();
      Variables.ClearView();
      VariableWatch.ClearView();
      CallStack.ClearView();
      }
    #endregion

    /// <inheritdoc/>
    protected override void Dispose(bool disposing)
      {
      if (disposing)
        {
        // The tab strip handlers are detached before the tab strip and trays are disposed.
        TrayBar.TrayChanged -= OnTrayBarChanged;
        TrayBar.Toggled -= OnTrayBarToggled;
        TrayBar.Dispose();
        Terminal.Dispose();
        Diagnostics.Dispose();
        Breakpoints.Dispose();
        Variables.Dispose();
        VariableWatch.Dispose();
        CallStack.Dispose();
        }
      base.Dispose(disposing);
      }

    #region ConsoleTabTray

    /// <summary> Console panel header or footer tab tray of the <see cref="ConsolePanel"/> view. </summary>
    public sealed class ConsolesTabTray : TabTray
    {
      /// <inheritdoc cref="ConsolesTrayChanged" />
      public event ConsolesTrayChanged Toggled;

      /// <inheritdoc cref="ConsolesTrayChanged" />
      public event ConsolesTrayChanged TrayChanged;

      /// <summary> The relevant <see cref="ConsoleTray"/> of the currently selected tab. </summary>
      public ConsoleTray? SelectedTray
        {
        // Returns null when nothing is selected or the selected item is not a console tab.
        get => (SelectedItem as ConsoleTab)?.Tray;
        set
          {
          // Setting a tray that has no tab leaves the current selection unchanged.
          var item = Items.OfType<ConsoleTab>().FirstOrDefault(t => t.Tray == value);
          if (item is not null)
            SelectedItem = item;
          }
        }

      /// <summary> Console panel header or footer tab tray of the <see cref="ConsolePanel"/> view. </summary>
      public ConsolesTabTray() : base()
      {
        // Docks the tab strip at the bottom.
        DockLocation = Rhino.UI.Internal.TabPanels.ControlBarDockLocation.Bottom;
      }

      /// <summary> Adds a tab for displaying a given <see cref="ConsoleTray"/>. </summary>
      /// <param name="tray"> A <see cref="ConsoleTray"/> for the newly added tab. </param>
      /// <param name="title"> The title for the newly added tab. </param>
      /// <param name="iconId"> The <see cref="RhinoCodeEditor.Themes.IThemeIcon.IconId"/> for the <see cref="RhinoCodeEditor.Themes.Theme.TryGetIcon(string, out Icon, IconStyle?, IconSize?)"/> command lookup. </param>
      /// <param name="errorIconId"> The <see cref="RhinoCodeEditor.Themes.IThemeIcon.IconId"/> for the <see cref="RhinoCodeEditor.Themes.Theme.TryGetIcon(string, out Icon, IconStyle?, IconSize?)"/> command lookup when the <see cref="Tab.Highlighted"/> value is set to the <see langword="true"/>. </param>
      public void AddTab(ConsoleTray tray, string title, string iconId, string errorIconId = default)
      {
        // When an error icon id is given, the tab shows that icon while HasError is set.
        AddTab(new ConsoleTab(tray, title, iconId, errorIconId));
      }

      /// <summary> Sets the title for a tab with a particular <see cref="ConsoleTray"/>. </summary>
      /// <param name="tray"> A <see cref="ConsoleTray"/> of the tab. </param>
      /// <param name="text"> The text to set for the title. </param>
      public void SetTabTitle(ConsoleTray tray, string text)
      {
        // Only the first tab for that tray is renamed, and a tray without a tab is ignored.
        var item = Items.OfType<ConsoleTab>().FirstOrDefault(t => t.Tray == tray);
        if (item is not null)
          item.Text = text;
      }

      /// <summary> Adds a grouping tab for displaying a given <see cref="ConsoleTray"/>. </summary>
      /// <param name="tray"> A <see cref="ConsoleTray"/> for the newly added tab. </param>
      /// <param name="title"> The title for the newly added tab. </param>
      /// <param name="iconId"> The <see cref="RhinoCodeEditor.Themes.IThemeIcon.IconId"/> for the <see cref="RhinoCodeEditor.Themes.Theme.TryGetIcon(string, out Icon, IconStyle?, IconSize?)"/> command lookup. </param>
      /// <param name="group"> The group name for the tab, used in <see cref="TabTray.ToggleTabGroup(string, bool)"/>. </param>
      public void AddGroupTab(ConsoleTray tray, string title, string iconId, string group)
      {
        // Group tabs get no error icon, so setting HasError on them falls back to the highlighted
        // icon.
        AddTab(new ConsoleTab(tray, title, iconId) { Group = group });
      }

      /// <summary> Highlights a tab if it has reported an error. </summary>
      /// <param name="index"> The index of the tab to highlight. </param>
      /// <param name="hasError"> The error state to update the tab with. </param>
      public void HighlightTabError(int index, bool hasError)
      {
        // An index with no tab, or a tab that is not a console tab, leaves every tab unchanged,
        // but the strip is still redrawn.
        var tab = Items.ElementAtOrDefault(index) as ConsoleTab;
        if (tab is not null)
          tab.HasError = hasError;
        Invalidate();
      }

      /// <inheritdoc/>
      protected override void OnMouseDown(MouseEventArgs e)
      {
        // Compares the selection before and after the base handling; a click on a different tab
        // raises TrayChanged there through OnSelectedItemChanged, while a click on the selected
        // tab leaves both values equal and raises Toggled.
        var prev = SelectedTray;
        base.OnMouseDown(e);
        var next = SelectedTray;

        // toggle console if tab is already selected
        if (prev == next)
          {
          if (SelectedItem is ConsoleTab tab)
            Toggled?.Invoke(tab.Tray);
          }
      }

      /// <inheritdoc/>
      protected override void OnSelectedItemChanged()
      {
        // Raised for every selection change, including one made from code, which is why the
        // ActiveTray setter detaches its listener first.
        base.OnSelectedItemChanged();
        if (SelectedItem is ConsoleTab console)
          TrayChanged?.Invoke(console.Tray);
      }

      /// <summary>
      /// A button to identify <see cref="ConsoleTray"/> view changes
      /// in the <see cref="ConsolePanel"/> for the <see cref="ConsolesTabTray"/>.
      /// </summary>
      private sealed class ConsoleTab : Tab
      {
        /// <summary>
        /// Plain highlighting resets the text and bitmap display flags to null before passing the
        /// value on, undoing the forced display that HasError sets.
        /// </summary>
        public override bool Highlighted { get => base.Highlighted; set { base.ShowText = null; base.ShowBitmap = null; base.Highlighted = value; } }

        public ConsoleTray Tray { get; }

        /// <summary>
        /// Writes the base highlight field directly instead of going through Highlighted, so the
        /// forced text and bitmap display are not reset; the getter reads the same highlight state
        /// back.
        /// </summary>
        public bool HasError
          {
          get => base.Highlighted;
          set
            {
            m_isHighlighted = value;
            if (m_isHighlighted)
              {
              base.ShowText = true;
              base.ShowBitmap = true;
              }
            else
              {
              base.ShowText = null;
              base.ShowBitmap = null;
              }

            // The error icon is loaded only in UpdateTheme, so before the first theme update, or
            // without an error icon id, an error tab shows the highlighted icon.
            Image = m_isHighlighted ? _errorIcon ?? m_highlightedIcon : m_icon;
            }
          }

        /// <summary> A button to identify <see cref="ConsoleTray"/> view changes
        /// in the <see cref="ConsolePanel"/> for the <see cref="ConsolesTabTray"/>. </summary>
        public ConsoleTab(ConsoleTray tray, string title, string iconId, string errorIconId = default) : base(title, iconId)
          {
          _errorIconId = errorIconId;
          Tray = tray;
          }

        // error theme color-scheme icon
        private readonly string _errorIconId;
        /// <summary>
        /// Loaded from _errorIconId by UpdateTheme and left unset when no id was given.
        /// </summary>
        private Icon _errorIcon;

        public override void UpdateTheme()
          {
          base.UpdateTheme();
          if (_errorIconId is null)
            return;

          var theme = ThemeRegistry.ActiveTheme;
          var compactSize = theme.GetIconSize(IconSize.Compact);
          var renderSize = GetRenderSize();
          // For example, a tab drawn no wider than the theme's compact icon size loads the compact
          // error icon, while a wider tab asks for an icon at its own render size.
          if (renderSize.Width <= compactSize.Width)
            {
            if (theme.TryGetIcon(_errorIconId, out var icon, IconStyle.Default, IconSize.Compact))
              _errorIcon = icon;
            }
          else
            {
            if (theme.TryGetIcon(_errorIconId, renderSize, out var errorIcon, IconStyle.Default, IconSize.Compact))
              _errorIcon = errorIcon;
            }
          }
      }
    }

    #endregion
  }
  #endregion
}
