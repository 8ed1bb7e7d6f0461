/*
 * Runs the code editor window: it owns four live models (commands, options, state and style) and
 * keeps its panels, splitters and commands in step with them. Each model exposes a TriggerProperty
 * that a one-way binding watches. When it fires, the matching UpdateX(RCE, trigger) skips change
 * ids it has already handled, passes the change to commands in its scope, raises PropertyChanged
 * and resets the change. Controls bound by InitControlBindings then get UpdateX(control, model),
 * filtered by EnableBindings and by scope. Switching workspaces rebuilds the options, state and
 * style models, and ShutDown tears down workspace, events, bindings, layout, commands and actions
 * in that order.
 */
using BaseCommand = RhinoCodeEditor.Editor.Commands.BaseCommand;
using RhinoCodeEditor.Editor.QuickAccess;
using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.Commands;
using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Editor.Panels.Splitters;
using RhinoCodeEditor.Debugger.Views;
using RhinoCodeEditor.Dialogs;
using RhinoCodeEditor.Editor.Commands;
using RhinoCodeEditor.Editor.Dialogs;
using RhinoCodeEditor.Editor.Menus;
using RhinoCodeEditor.Editor.Panels;
using RhinoCodeEditor.Editor.Panels.Browsers;
using RhinoCodeEditor.Editor.Panels.Consoles;
using RhinoCodeEditor.Editor.Panels.Splitters;
using RhinoCodeEditor.Extensions;
using RhinoCodeEditor.Forms;
using RhinoCodeEditor.Themes;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Storage.Local;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Serialization.Json;
using Rhino.UI;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace RhinoCodeEditor.Editor
{
  internal sealed partial class RCE : BaseForm, ICommandsControl, IOptionsControl, IStatedControl, IStyledControl, INotifyPropertyChanged
  {
    #region commands
    /// <summary>
    /// Created in InitCommands and set to null in DeInitCommands; bound controls follow it through
    /// the PropertyChanged raised by UpdateCommands(RCE, trigger).
    /// </summary>
    public ICommands ActiveCommands { get; private set; }

    /// <summary>
    /// Cached undo/redo commands that OnActionsChanged refreshes; they stay null until the window's
    /// own UpdateCommands has run once.
    /// </summary>
    private UndoLastCodeActionCommand _undoCodeCmd;
    private RedoLastCodeActionCommand _redoCodeCmd;
    private UndoLastActionCommand _undoCmd;
    private RedoLastActionCommand _redoCmd;

    #region ICommandsControl
    CommandsScope ICommandsControl.CommandScope { get; } = CommandsScope.Editor;
    /// <summary>
    /// Looks the four commands up again from the current command set, so OnActionsChanged always
    /// updates the instances that ActiveCommands holds now.
    /// </summary>
    void ICommandsControl.UpdateCommands(RCE rce)
    {
      _undoCodeCmd = ActiveCommands.Find<UndoLastCodeActionCommand>();
      _redoCodeCmd = ActiveCommands.Find<RedoLastCodeActionCommand>();
      _undoCmd = ActiveCommands.Find<UndoLastActionCommand>();
      _redoCmd = ActiveCommands.Find<RedoLastActionCommand>();
    }
    #endregion
    #endregion
    #region options
    public IOptions ActiveOptions { get; private set; }

    #region IOptionsControl
    OptionsScope IOptionsControl.OptionsScope { get; } = OptionsScope.Editor;
    /// <summary>
    /// The window's own reaction to an options change: it opens or collapses the browser and
    /// console panes to match the two show flags.
    /// </summary>
    void IOptionsControl.UpdateOptions(RCE rce)
    {
      _browserSplitter.ToggleTarget(rce.ActiveOptions.ShowBrowser);
      _consoleSplitter.ToggleTarget(rce.ActiveOptions.ShowConsole);
    }
    #endregion
    #endregion
    #region state
    public IState ActiveState { get; private set; }

    #region IStatedControl
    StateScope IStatedControl.StateScope { get; } = StateScope.Editor;
    /// <summary>
    /// The state-driven layout switch. UpdateCodeActions runs first, so every code added or removed
    /// by this change gains or loses its undo stack before anything else. EndRestoreProgress then
    /// runs on every state update. A pause begun for RestoringCode is therefore resumed as soon as
    /// the state moves on, and if the state is still RestoringCode it is paused again below.
    /// </summary>
    void IStatedControl.UpdateState(RCE rce)
    {
      IState state = rce.ActiveState;
      IStateChange change = state.CurrentChange;
      // Can be null when no code is active; only the RestoringCode case uses it.
      Code activeCode = state.ActiveCode?.Code;

      Actions.UpdateCodeActions(rce.ActiveState.CurrentChange);

      EndRestoreProgress();

      switch (state.CurrentState)
      {
        // Any state not listed leaves the layout as it is.
        default:
          return;
        // During initialization neither pane can be split, and the editing area shows the welcome
        // panel.
        case EditorState.Initializing:
          _browserSplitter.CanSplit = false;
          _consoleSplitter.CanSplit = false;
          _consoleSplitter.EditingArea.Content = Welcome;
          return;
        // When idle the browser may split and the console may not. A code preview, if there is
        // one, shows in the Codes panel; otherwise the welcome panel shows, and it is only
        // reassigned when something else is showing.
        case EditorState.Idling:
          _browserSplitter.CanSplit = true;
          _consoleSplitter.CanSplit = false;
          RecoverFromMinimize();
          if (state.HasPreview)
          {
            _consoleSplitter.EditingArea.Content = Codes;
          }
          else if (_consoleSplitter.EditingArea.Content != Welcome)
          {
            _consoleSplitter.EditingArea.Content = Welcome;
          }
          // Removing codes while idle collapses the console through the ShowConsole option, which
          // reaches the splitter again through UpdateOptions.
          if (change.RemovedCodes.Any())
          {
            ActiveOptions.ShowConsole = false;
          }
          return;
        // Editing lets both panes split and keeps the Codes panel in the editing area, assigning
        // it only when it is not already there.
        case EditorState.EditingCode:
          _browserSplitter.CanSplit = true;
          _consoleSplitter.CanSplit = true;
          RecoverFromMinimize();
          if (_consoleSplitter.EditingArea.Content != Codes)
          {
            _consoleSplitter.EditingArea.Content = Codes;
          }
          return;
        case EditorState.RestoringCode:
          BeginRestoreProgress(activeCode);
          return;
        // Starts the delayed minimize; the switch returns without waiting for it.
        case EditorState.PlayingCode:
        case EditorState.ProfilingCode:
          MinimizeOnExecute();
          return;
        case EditorState.DebuggingCode:
          // Attaching a debugger both shows the console and, further down, starts the minimize. A
          // pause instead brings a minimized window back.
          if (DebuggerStateChange.Attached == change.Code.DebuggerChange)
          {
            ActiveOptions.ShowConsole = true;
          }
          if (DebuggerStateChange.Paused == change.Code.DebuggerChange)
          {
            RecoverFromMinimize();
          }
          else if (DebuggerStateChange.Attached == change.Code.DebuggerChange)
          {
            MinimizeOnExecute();
          }
          return;
        case EditorState.PlayingForeverCode:
          return;
      }
    }
    /// <summary>
    /// Identifies the pause context this window passes to the platforms while packages restore.
    /// </summary>
    private static readonly Guid s_pauseCtxId;
    /// <summary>
    /// Keeps Pause and Resume paired: Begin does nothing while set, and End does nothing while
    /// clear.
    /// </summary>
    bool _isRestoring = false;
    /// <summary>
    /// Disables the window and pauses all platforms under a titled context. For example, with the
    /// English string and a code titled "main", the title is "Restoring Packages (main)".
    /// </summary>
    private void BeginRestoreProgress(Code code)
    {
      if (_isRestoring)
      {
        return;
      }

      _isRestoring = true;
      Enabled = false;

      string title = Localization.LocalizeString("Restoring Packages", 582);
      string codeTitle = code.Title;

      // A blank title falls back to the title of the URI endpoint, and then to Code.DefaultTitle.
      if (string.IsNullOrWhiteSpace(codeTitle))
      {
        codeTitle = code?.Uri?.GetEndpointTitle() ?? Code.DefaultTitle;
      }

      title = $"{title} ({codeTitle})";

      RhinoCode.Platforms.Pause(new PauseContext(s_pauseCtxId, title));
    }
    /// <summary>
    /// Undoes BeginRestoreProgress: it re-enables the window and resumes the platforms, but only if
    /// a restore was begun.
    /// </summary>
    private void EndRestoreProgress()
    {
      if (!_isRestoring)
      {
        return;
      }

      Enabled = true;
      _isRestoring = false;

      RhinoCode.Platforms.Resume();
    }
    #endregion
    #endregion
    #region style
    public IStyle ActiveStyle { get; private set; }

    #region IStyledControl
    StyleScope IStyledControl.StyleScope { get; } = StyleScope.Editor;
    /// <summary>
    /// Rethemes the prompt and splitters, then applies the stored window bounds. _recordWindow is
    /// cleared while the size and location are set. Without that, the OnSizeChanged and
    /// OnLocationChanged handlers would write a half-applied window (new size, old location) back
    /// into ActiveStyle.Window in the middle of the update.
    /// </summary>
    void IStyledControl.UpdateStyle(RCE rce)
    {
      _prompt?.UpdateTheme();

      _browserSplitter?.UpdateTheme();
      _consoleSplitter?.UpdateTheme();

      WorkspaceEditorWindow window = rce.ActiveStyle.Window;
      if (window != null && window != WorkspaceEditorWindow.Empty)
      {
        // An Empty bounded window leaves the size and location as they are.
        WorkspaceEditorWindow boundedWindow = window.GetBoundedWindow(this);
        if (boundedWindow != WorkspaceEditorWindow.Empty)
        {
          _recordWindow = false;

          SetClientSize(boundedWindow.Size);
          Location = boundedWindow.Location;

          _recordWindow = true;
        }
      }
    }
    /// <summary>
    /// Only a visible window records its bounds, so moves made while hidden or before showing are
    /// not stored.
    /// </summary>
    protected override void OnLocationChanged(EventArgs e)
    {
      base.OnLocationChanged(e);
      if (Visible)
      {
        SetWindow();
      }
    }
    /// <summary>
    /// Same rule as OnLocationChanged: resizes are recorded only while the window is visible.
    /// </summary>
    protected override void OnSizeChanged(EventArgs e)
    {
      base.OnSizeChanged(e);
      if (Visible)
      {
        SetWindow();
      }
    }
    /// <summary>
    /// Stores the current bounds into the style. It does nothing before a style exists or while
    /// UpdateStyle has recording suspended.
    /// </summary>
    private void SetWindow()
    {
      if (ActiveStyle == null)
      {
        return;
      }

      if (_recordWindow)
      {
        ActiveStyle.Window = new WorkspaceEditorWindow(this);
      }
    }
    /// <summary>
    /// Cleared only for the span in which UpdateStyle applies stored bounds.
    /// </summary>
    private bool _recordWindow = true;
    #endregion
    #endregion
    #region workspaces
    /// <summary>
    /// Id of the workspace the current models were built for; ChangeWorkspace hands it back to the
    /// shared registry when it switches away.
    /// </summary>
    public Guid ActiveWorkspaceId { get; private set; }
    /// <summary>
    /// The window is disabled while the models are swapped. UpdateBindings must run after
    /// ChangeWorkspace, because it binds to the new models' TriggerProperty. ForceRefresh comes
    /// last, so the full refresh reaches the new bindings and redraws every control for the new
    /// workspace.
    /// </summary>
    public void OpenWorkspace(Workspace workspace)
    {
      Enabled = false;

      ChangeWorkspace(workspace);
      UpdateBindings();

      Enabled = true;
      ActiveState.ForceRefresh();
    }
    /// <summary>
    /// Closing never leaves the window without a workspace: it opens a freshly borrowed, new
    /// workspace registered to this editor's launch id.
    /// </summary>
    public void CloseWorkspace()
    {
      OpenWorkspace(BorrowWorkspace(LaunchOptions.Id));
    }
    /// <summary>
    /// Chooses the first workspace. A standalone editor reuses the workspace it last edited, if
    /// that workspace is not open elsewhere and its languages are ready. Failing that, it borrows a
    /// new one if the launch languages are ready. Otherwise it starts on a plain unregistered
    /// Workspace; AreLanguagesReady has then subscribed to language status changes, and
    /// OnLanguageStatusChanged switches over once every editable language is ready.
    /// </summary>
    private void InitWorkspace()
    {
      Workspace workspace;

      if (!LaunchOptions.Embedded)
      {
        Workspace editorWorkspace = GetEditorWorkspace(LaunchOptions.Id);
        if (editorWorkspace != null && !IsWorkspaceBorrowed(editorWorkspace.Id))
        {
          if (AreLanguagesReady(editorWorkspace.State.LanguageSpec))
          {
            // the Editor workspace can be used
            workspace = editorWorkspace;
            BorrowWorkspace(LaunchOptions.Id, editorWorkspace.Id);
          }
          else
          {
            workspace = new Workspace();
          }
        }
        else
        {
          // there is no idle workspace for this Editor
          if (AreLanguagesReady(LaunchOptions.LanguageSpec))
          {
            workspace = BorrowWorkspace(LaunchOptions.Id);
          }
          else
          {
            workspace = new Workspace();
          }
        }
      }
      else
      {
        // embedded code editor gets an empty workspace
        workspace = new Workspace();
      }

      // Runs even for the embedded case, so the models always exist after initialization.
      ChangeWorkspace(workspace);
    }
    /// <summary>
    /// Swaps the three models to a new workspace. The old models are told to close, and then the
    /// config is stored so the file reflects those closes. Each binding is unbound before its model
    /// is replaced; UpdateBindings binds to the new ones later. The old models are disposed only
    /// after their replacements exist. A null workspace still yields fresh models over an empty
    /// Workspace, which is how DeInitWorkspace uses it.
    /// </summary>
    private void ChangeWorkspace(Workspace workspace)
    {
      Actions.Clear();

      Guid activeWorkspaceId = ActiveWorkspaceId;

      IOptions activeOptions = ActiveOptions;
      IState activeState = ActiveState;
      IStyle activeStyle = ActiveStyle;

      activeOptions?.CloseWorkspace();
      activeState?.CloseWorkspace();
      activeStyle?.CloseWorkspace();

      StoreConfigs();
      workspace = workspace ?? new Workspace();

      ActiveWorkspaceId = workspace.Id;

      _optionsBinding?.Unbind();
      ActiveOptions = new RCEOptions(this, workspace);
      
      _stateBinding?.Unbind();
      ActiveState = new RCEState(this, workspace);
      
      _styleBinding?.Unbind();
      ActiveStyle = new RCEStyle(this, workspace);

      activeOptions?.Dispose();
      activeState?.Dispose();
      activeStyle?.Dispose();

      // Gives the previous workspace back, stamping its time. This does nothing for ids that are
      // not registered or not borrowed, such as a plain new Workspace.
      ReturnWorkspace(activeWorkspaceId);
    }
    /// <summary>
    /// Subscribes OnLanguageStatusChanged to every matching language that is not ready, rather than
    /// stopping at the first, so each one reports when it becomes ready. Returns true when the spec
    /// matches no unready language.
    /// </summary>
    private bool AreLanguagesReady(LanguageSpec languageSpec)
    {
      bool areAllLanguagesReady = true;
      foreach (ILanguage language in EditableLanguages.WherePasses(languageSpec)
        .Where(l => !l.Status.IsReady))
      {
        language.Status.StatusChanged += OnLanguageStatusChanged;
        areAllLanguagesReady = false;
      }
      return areAllLanguagesReady;
    }
    /// <summary>
    /// Unsubscribes each language once it is ready, and waits until every editable language is
    /// ready, not only those in the launch spec. It then picks a workspace as InitWorkspace does,
    /// without the language check. The workspace is borrowed at once, but it is opened later on the
    /// UI thread.
    /// </summary>
    private void OnLanguageStatusChanged(ILanguage language, Rhino.Runtime.Code.ProgressChangedEventArgs args)
    {
      if (language.Status.IsReady)
      {
        language.Status.StatusChanged -= OnLanguageStatusChanged;
      }

      if (EditableLanguages.Any(l => !l.Status.IsReady))
      {
        return;
      }

      Workspace workspace;
      Workspace editorWorkspace = GetEditorWorkspace(LaunchOptions.Id);

      if (editorWorkspace != null && !IsWorkspaceBorrowed(editorWorkspace.Id))
      {
        // the Editor workspace can be used
        workspace = editorWorkspace;
        BorrowWorkspace(LaunchOptions.Id, editorWorkspace.Id);
      }
      else
      {
        // there is no idle workspace for this Editor
        workspace = BorrowWorkspace(LaunchOptions.Id);
      }

      // Yield defers the switch until the window has finished initializing; if initialization
      // completes with false, the borrowed workspace is not opened.
      Application.Instance.InvokeAsync(async () =>
      {
        if (await Yield())
        {
          OpenWorkspace(workspace);
        }
      });
    }
    /// <summary>
    /// Removes the status handler from every language, including ones it was never attached to,
    /// which the event removal ignores. ChangeWorkspace(null) then stores the config and returns
    /// the current workspace.
    /// </summary>
    private void DeInitWorkspace()
    {
      foreach (ILanguage language in RhinoCode.Languages)
      {
        language.Status.StatusChanged -= OnLanguageStatusChanged;
      }

      ChangeWorkspace(null);
    }
    /// <summary>
    /// Callers resume only after _initialized is completed, and its bool result decides whether
    /// they go on.
    /// </summary>
    private Task<bool> Yield()
    {
      return _initialized.Task;
    }
    #endregion
    #region launch options
    public static Version RCEVersion { get; }
    public CodeEditorLaunchOptions LaunchOptions { get; }
    public bool HideOnClose { get; set; }
    public void Show()
    {
      base.Show();
      // Controls bind to the state as the window loads, so changes made before are told again.
      ActiveState.ForceRefresh();
      ActiveState.Refresh();
    }
    /// <summary>
    /// Does nothing before the window has loaded; it unhides the window, then brings it forward,
    /// which also refreshes the state.
    /// </summary>
    public void Focus()
    {
      if (Loaded)
      {
        Visible = true;
        BringToFront();
      }
    }
    public void BringToFront()
    {
      if (Loaded)
      {
        base.BringToFront();
        ActiveState.Refresh();
      }
    }
    public void Hide()
    {
      Visible = false;
    }
    /// <summary>
    /// Escape dismisses the active notification after the base key handling has run.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
      base.OnKeyDown(e);
      if (Keys.Escape == e.Key)
      {
        ActiveState.DismissNotification();
      }
    }
    /// <summary>
    /// Raised when a close is turned into a hide because HideOnClose is set.
    /// </summary>
    public event EventHandler<EventArgs> HideOnClosed;
    /// <summary>
    /// Set once the close command has confirmed; the next OnClosing consumes it, so that pass skips
    /// the command.
    /// </summary>
    private bool _closeConfirmed;
    /// <summary>
    /// Ends any debug session first and pumps the UI loop until the state leaves DebuggingCode. If
    /// the close is not confirmed and a close command is bound, the close is cancelled and the
    /// command decides. e.Cancel must be set before the await, because the closing event has
    /// returned by the time the command finishes. Otherwise the window either hides or shuts down.
    /// </summary>
    protected override async void OnClosing(CancelEventArgs e)
    {
      ActiveState.TriggerEndDebug();
      // The stopped run detaches on the UI thread; the session is over before the workspace closes.
      while (ActiveState.CurrentState == EditorState.DebuggingCode)
        Application.Instance.RunIteration();

      // Reading and clearing in one step makes a confirmation count for exactly one close.
      bool confirmed = _closeConfirmed;
      _closeConfirmed = false;
      var closeEditorCommand = ActiveCommands.Find<CloseEditorCommand>();
      if (!confirmed && closeEditorCommand.HasBoundCommand)
      {
        e.Cancel = true;
        var args = new CommandArgs();
        await closeEditorCommand.BoundCommand.ExecuteWithArgs(this, args);

        if (args.Cancel)
        {
          return;
        }

        // Closing again from inside the closing handler is not allowed, so the confirmed close
        // runs afterwards on the UI thread.
        _closeConfirmed = true;
        Application.Instance.InvokeAsync(Close);
        return;
      }

      // Hiding cancels the close and keeps the window, its models and its workspace alive; the
      // hide itself is queued on the UI thread.
      if (HideOnClose)
      {
        HideOnClosed?.Invoke(this, new EventArgs());

        Application.Instance.InvokeAsync(Hide);
        e.Cancel = true;
      }
      else
      {
        // A real close hides the window and tears everything down through ShutDown.
        Visible = false;
        ShutDown();
      }
    }
    /// <summary>
    /// A managed dispose also runs ShutDown before the base dispose.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        ShutDown();
      }
      base.Dispose(disposing);
    }
    /// <summary>
    /// Each dimension falls back on its own. For example, a StartSize of width 800 with no height
    /// gives width 800 and the default style's window height. The minimum size falls back to the
    /// theme's window minimum in the same way.
    /// </summary>
    private void SetClientSize()
    {
      var size = new Size(LaunchOptions.StartSize?.Width ?? RCEStyle.DefaultStyle.Window.Size.Width,
        LaunchOptions.StartSize?.Height ?? RCEStyle.DefaultStyle.Window.Size.Height);
      var minSize = new Size(LaunchOptions.MinimumSize?.Width ?? Theme.WindowMinimumSize.Width,
        LaunchOptions.MinimumSize?.Height ?? Theme.WindowMinimumSize.Height);
      SetClientSize(size, minSize);
    }
    /// <summary>
    /// Centering on an owner window takes precedence over StartLocation; with neither, the location
    /// is left as it is.
    /// </summary>
    private void SetLocation()
    {
      if ((LaunchOptions.CenterOnParent ?? false) && Owner is Window parent)
      {
        Location = parent.Bounds.AtCenter(ClientSize);
      }
      else if (LaunchOptions.StartLocation is Point location)
      {
        Location = location;
      }
    }
    /// <summary>
    /// Only display errors are handled. They are charged to the active code through code.Throw,
    /// logged, shown as a warning (isPlatformError makes the kind Warning), and the window is
    /// brought forward. With no active code, or when Throw returns null, nothing is shown.
    /// </summary>
    private void OnPlatformErrored(IPlatform platform, PlatfromErrorArgs args)
    {
      switch (args.Source)
      {
        case PlatfromErrorSource.Display:
          Code code = ActiveState.ActiveCode?.Code;
          if (code != null)
          {
            ExecuteException execEx = code.Throw(new RunContext(), args.Exception);
            if (execEx != null)
            {
              RhinoCode.Logger.Error($"Platform display error occured | {execEx}");
              NotifyExecuteError(code, ContextIdentity.Empty, execEx, true);
              BringToFront();
            }
          }
          break;
      }
    }
    /// <summary>
    /// Detaches from the platform that unloaded. Once no platform is ready any more, the window
    /// closes and tears down.
    /// </summary>
    private void OnPlatformShutdown(IPlatform platform)
    {
      platform.Errored -= OnPlatformErrored;
      platform.Unloaded -= OnPlatformShutdown;

      if (!RhinoCode.Platforms.Where(p => p.Status.IsReady).Any())
      {
        Close();
        ShutDown();
      }
    }
    /// <summary>
    /// The workspace goes first, so the config is stored while the models still exist. Layout event
    /// handlers are removed before the layout they live on is disposed. Platform handlers are only
    /// removed for a non-embedded editor.
    /// </summary>
    private void ShutDown()
    {
      DeInitWorkspace();
      DeInitLayoutEvents();
      DeInitBindings();
      DeInitLayout();
      DeInitCommands();
      DeInitActions();

      ThemeRegistry.ActiveThemeChanged -= OnActiveThemeChanged;

      if (!LaunchOptions.Embedded)
      {
        foreach (IPlatform platform in RhinoCode.Platforms)
        {
          platform.Errored -= OnPlatformErrored;
          platform.Unloaded -= OnPlatformShutdown;
        }
      }
    }
    /// <summary>
    /// Completion source that Yield hands out; its result gates work deferred until initialization
    /// ends.
    /// </summary>
    private readonly TaskCompletionSource<bool> _initialized;
    #endregion
    #region bindings
    /// <summary>
    /// While false, per-control updates are skipped and UpdateOptions leaves its change un-reset.
    /// </summary>
    private bool EnableBindings;
    /// <summary>
    /// Window-level one-way bindings to each model's TriggerProperty; each is unbound before its
    /// model is replaced or the window shuts down.
    /// </summary>
    private DualBinding<object> _commandsBinding;
    private DualBinding<object> _optionsBinding;
    private DualBinding<object> _stateBinding;
    private DualBinding<object> _styleBinding;
    /// <summary>
    /// For each model interface the control implements, binds a setter-only delegate to the
    /// matching RCE property. When RCE raises PropertyChanged for that property, the delegate calls
    /// UpdateX(control, model), which applies the scope filter. A control implementing all four
    /// interfaces gets four bindings.
    /// </summary>
    private void InitControlBindings<T>(T control) where T : BindableWidget
    {
      if (control is ICommandsControl)
      {
        control.Bind(Binding.Delegate<ICommandsControl, ICommands>(
          null,
          UpdateCommands),
          Binding.Property<RCE, ICommands>(this, rce => rce.ActiveCommands));
      }
      if (control is IOptionsControl)
      {
        control.Bind(Binding.Delegate<IOptionsControl, IOptions>(
        null,
          UpdateOptions),
          Binding.Property<RCE, IOptions>(this, rce => rce.ActiveOptions));
      }
      if (control is IStatedControl)
      {
        control.Bind(Binding.Delegate<IStatedControl, IState>(
        null,
          UpdateState),
          Binding.Property<RCE, IState>(this, rce => rce.ActiveState));
      }
      if (control is IStyledControl)
      {
        control.Bind(Binding.Delegate<IStyledControl, IStyle>(
        null,
          UpdateStyle),
          Binding.Property<RCE, IStyle>(this, rce => rce.ActiveStyle));
      }
    }
    /// <summary>
    /// Reads the flag stored in the control's Properties; a control that was never marked reads as
    /// false.
    /// </summary>
    private static bool GetStyleState(BindableWidget control)
    {
      return control.Properties.Get<bool>("is_style_applied");
    }
    private static void SetStyleState(BindableWidget control)
    {
      control.Properties.Set("is_style_applied", true);
    }
    /// <summary>
    /// The flag makes this idempotent: a control's bindings are created only on its first call, and
    /// later calls just mark it again.
    /// </summary>
    private void InitBindings<T>(T control) where T : BindableWidget
    {
      if (!GetStyleState(control))
      {
        InitControlBindings<T>(control);
      }
      SetStyleState(control);
    }
    private void DeInitBindings()
    {
      Styles.Clear();
    }
    /// <summary>
    /// Creates the commands, binds the window to their trigger, then runs the window's own
    /// UpdateCommands so the undo/redo commands are cached from the start.
    /// </summary>
    private void InitCommands()
    {
      ActiveCommands = new RCECommands(this);

      _commandsBinding = this.Bind(Binding.Delegate<RCE, object>(
        null,
        (rce, trigger) => UpdateCommands(rce, trigger)),
        Binding.Property<RCE, object>(this, rce => rce.ActiveCommands.TriggerProperty), DualBindingMode.OneWay);

      (this as ICommandsControl).UpdateCommands(this);
    }
    /// <summary>
    /// Unbinds before disposing, and returns early when the commands are already gone, so a second
    /// ShutDown passes through here harmlessly.
    /// </summary>
    private void DeInitCommands()
    {
      _commandsBinding?.Unbind();

      if (ActiveCommands == null)
      {
        return;
      }

      ActiveCommands.Dispose();
      ActiveCommands = null;
    }
    /// <summary>
    /// Binds the window to the current options, state and style models. The commands binding is not
    /// part of this, since the commands are not rebuilt when the workspace changes.
    /// </summary>
    private void UpdateBindings()
    {
      _optionsBinding = this.Bind(Binding.Delegate<RCE, object>(
        null,
        (rce, trigger) => UpdateOptions(rce, trigger)),
        Binding.Property<RCE, object>(this, rce => rce.ActiveOptions.TriggerProperty), DualBindingMode.OneWay);
      _stateBinding = this.Bind(Binding.Delegate<RCE, object>(
        null,
        (rce, trigger) => UpdateState(rce, trigger)),
        Binding.Property<RCE, object>(this, rce => rce.ActiveState.TriggerProperty), DualBindingMode.OneWay);
      _styleBinding = this.Bind(Binding.Delegate<RCE, object>(
        null,
        (rce, trigger) => UpdateStyle(rce, trigger)),
        Binding.Property<RCE, object>(this, rce => rce.ActiveStyle.TriggerProperty), DualBindingMode.OneWay);
    }
    /// <summary>
    /// Ids of the last change handled per model; a trigger that fires again for the same change id
    /// is ignored.
    /// </summary>
    private Guid _lastCommandChangeId;
    private Guid _lastOptionsChangeId;
    private Guid _lastStateChangeId;
    private Guid _lastStyleChangeId;
    /// <summary>
    /// Notifies bound controls, records the id and then resets the change. The reset must come
    /// after the notification, because each control's UpdateCommands(control, commands) checks
    /// CurrentChange.HasScope while PropertyChanged is being raised.
    /// </summary>
    private void UpdateCommands(RCE rce, object trigger)
    {
      var change = ActiveCommands.CurrentChange as PropertyChange<CommandsScope>;

      Guid changeId = change.Id;
      if (changeId == _lastCommandChangeId)
      {
        return;
      }

      rce.OnPropertyChanged(nameof(ActiveCommands));
      _lastCommandChangeId = changeId;

      change.Reset();
    }
    /// <summary>
    /// Updates a control only when bindings are enabled and the change includes the control's
    /// commands scope.
    /// </summary>
    private void UpdateCommands(ICommandsControl control, ICommands commands)
    {
      if (EnableBindings && commands.CurrentChange.HasScope(control.CommandScope))
      {
        control.UpdateCommands(this);
      }
    }
    /// <summary>
    /// Before notifying controls, updates every command whose OptionsScope is in the change. A
    /// command that has a bound command and does not handle it itself forwards the update to that
    /// bound command. Returning while bindings are off leaves the id unrecorded, so the same change
    /// reaches the commands again on the next trigger.
    /// </summary>
    private void UpdateOptions(RCE rce, object trigger)
    {
      var change = ActiveOptions.CurrentChange as PropertyChange<OptionsScope>;

      Guid changeId = change.Id;
      if (changeId == _lastOptionsChangeId)
      {
        return;
      }

      if (ActiveCommands is RCECommands commands)
      {
        IEnumerable<BaseCommand> optionsCommands = commands.Query<BaseCommand>()
          .Where(c => change.HasScope(c.OptionsScope));
        foreach (BaseCommand optionsCommand in optionsCommands)
        {
          if (!optionsCommand.HandlesBoundCommand && optionsCommand.HasBoundCommand)
          {
            optionsCommand.BoundCommand.UpdateOptions(rce);
          }
          else
          {
            optionsCommand.UpdateOptions(rce);
          }
        }
      }
      // Until the controls are bound the change is kept, so that their first update (when the
      // window is shown) applies the launch overrides.
      if (!EnableBindings)
        return;
      rce.OnPropertyChanged(nameof(ActiveOptions));
      _lastOptionsChangeId = changeId;

      change.Reset();
    }
    private void UpdateOptions(IOptionsControl control, IOptions options)
    {
      if (EnableBindings && options.CurrentChange.HasScope(control.OptionsScope))
      {
        control.UpdateOptions(this);
      }
    }
    /// <summary>
    /// Follows the same pattern as UpdateOptions but skips locked commands, and it always notifies
    /// the controls, whether or not bindings are enabled.
    /// </summary>
    private void UpdateState(RCE rce, object trigger)
    {
      var change = ActiveState.CurrentChange as PropertyChange<StateScope>;

      Guid changeId = change.Id;
      if (changeId == _lastStateChangeId)
      {
        return;
      }

      if (ActiveCommands is RCECommands commands)
      {
        IEnumerable<BaseCommand> stateCommands = commands
            .Where(c => !c.IsLocked)
            .Where(c => change.HasScope(c.StateScope));
        foreach (BaseCommand stateCommand in stateCommands)
        {
          if (!stateCommand.HandlesBoundCommand && stateCommand.HasBoundCommand)
          {
            stateCommand.BoundCommand.UpdateState(rce);
          }
          else
          {
            stateCommand.UpdateState(rce);
          }
        }
      }
      rce.OnPropertyChanged(nameof(ActiveState));
      _lastStateChangeId = changeId;

      change.Reset();
    }
    private void UpdateState(IStatedControl control, IState state)
    {
      if (EnableBindings && state.CurrentChange.HasScope(control.StateScope))
      {
        control.UpdateState(this);
      }
    }
    /// <summary>
    /// Style changes go straight to the controls; no commands take style updates here.
    /// </summary>
    private void UpdateStyle(RCE rce, object trigger)
    {
      var change = ActiveStyle.CurrentChange as PropertyChange<StyleScope>;

      Guid changeId = change.Id;
      if (changeId == _lastStyleChangeId)
      {
        return;
      }

      rce.OnPropertyChanged(nameof(ActiveStyle));
      _lastStyleChangeId = changeId;

      change.Reset();
    }
    private void UpdateStyle(IStyledControl control, IStyle style)
    {
      if (EnableBindings && style.CurrentChange.HasScope(control.StyleScope))
      {
        control.UpdateStyle(this);
      }
    }
    /// <summary>
    /// Opens code from a link inside an editor. Code in a browser-only language is edited in place
    /// with the current editor options and theme; any other code is added to the state. A failure
    /// is logged and shown as an error notification.
    /// </summary>
    private void OnEditorsOpenedCode(object sender, EditorContextOpenCodeArgs e)
    {
      var template = e.Template;
      if (template != null)
      {
        try
        {
          Code code = template.CreateCode();
          if (EditorKind.BrowserOnly == code.Language.Capabilities.EditorKind)
          {
            code.Edit<Control>(ActiveOptions.GetEditorOptions(), ActiveOptions.GetEditorTheme());
          }
          else
          {
            ActiveState.AddCode(code, AddOptions.Default);
          }
        }
        catch (Exception ex)
        {
          RhinoCode.Logger.Error($"Error opening code from editor link | {ex}");
          NotifyError("Error opening script");
        }
      }
    }
    /// <summary>
    /// Expanding an error in an editor opens the terminal tray by running its toggle command with
    /// true.
    /// </summary>
    private void OnEditorsErrorExpanded(object sender, EditorContextErrorExpandedArgs e)
    {
      ActiveCommands.Find<ToggleTerminalTrayCommand>().Execute(new EditorLayoutToggleArgs(true));
    }
    private void OnEditorsEditContextChanged(object sender, EventArgs e)
    {
      ActiveState.Refresh();
    }
    /// <summary>
    /// Selecting a diagnostic that carries a reference activates its code and moves the editor to
    /// the referenced position; diagnostics without a reference, or whose code is not open, are
    /// ignored.
    /// </summary>
    private async void OnConsoleMessagesSelectionChanged(object sender, DiagnosticsTraySelectionChangedArgs e)
    {
      if (e.Diagnostic.HasReference)
      {
        CodeReference reference = e.Diagnostic.Reference;
        if (e.Diagnostic.HasReference)
        {
          Code code = ActiveState.FindCode(e.Diagnostic)?.Code;
          if (code != null)
          {
            ActiveState.ActivateCode(code.Id);
            await Codes.Editors.Goto(code, reference.Position);
          }
        }
      }
    }
    /// <summary>
    /// Waits for initialization and does nothing in states whose enum value is below Idling;
    /// otherwise it applies the saved ShowConsole option to the new splitter.
    /// </summary>
    private async void OnConsoleSplitterReady()
    {
      if (!await Yield() || EditorState.Idling > ActiveState.CurrentState)
      {
        return;
      }

      _consoleSplitter.ToggleTarget(ActiveOptions.ShowConsole);
    }
    /// <summary>
    /// A user expanding or collapsing the console writes the choice back into the options, which
    /// UpdateOptions then spreads.
    /// </summary>
    private void OnConsoleSplitterExpanded()
    {
      ActiveOptions.ShowConsole = true;
    }
    private void OnConsoleSplitterReduced()
    {
      ActiveOptions.ShowConsole = false;
    }
    /// <summary>
    /// Same as OnConsoleSplitterReady, but for the browser pane and ShowBrowser.
    /// </summary>
    private async void OnBrowserSplitterReady()
    {
      if (!await Yield() || EditorState.Idling > ActiveState.CurrentState)
      {
        return;
      }

      _browserSplitter.ToggleTarget(ActiveOptions.ShowBrowser);
    }
    /// <summary>
    /// A user expanding or collapsing the browser writes the choice back into ShowBrowser.
    /// </summary>
    private void OnBrowserSplitterExpanded()
    {
      ActiveOptions.ShowBrowser = true;
    }
    private void OnBrowserSplitterReduced()
    {
      ActiveOptions.ShowBrowser = false;
    }
    /// <summary>
    /// A selected ProjectCode is handled like any template selection; selecting anything else only
    /// forces a refresh.
    /// </summary>
    private void OnProjectSelectionChanged(object sender, EventArgs e)
    {
      if (Browser.Project.SelectedCode is ProjectCode code)
      {
        OnTemplateSelected(code);
      }
      else
      {
        ActiveState.ForceRefresh();
      }
    }
    private void OnExplorerSelectionChanged(object sender, EventArgs e)
    {
      OnTemplateSelected(Browser.Explorer.SelectedCode);
    }
    private void OnTemplatesSelectionChanged(object sender, EventArgs e)
    {
      OnTemplateSelected(Browser.Templates.SelectedCode);
    }
    private void OnExamplesSelectionChanged(object sender, EventArgs e)
    {
      OnTemplateSelected(Browser.Examples.SelectedCode);
    }
    private void OnBrowserExpandError(object sender, ExpandErrorArgs e)
    {
      NotifyError(e.Result.Message);
    }
    /// <summary>
    /// A null selection just refreshes. A template whose code is already open activates that code.
    /// A template in a separate-editor language opens as a preview, and a preview failure is logged
    /// and reported but the refresh still runs. Any other template only forces a refresh.
    /// </summary>
    private void OnTemplateSelected(Template item)
    {
      if (item == null)
      {
        ActiveState.Refresh();
        return;
      }

      IStateCode code = ActiveState.FindCode(item);
      if (code != null)
      {
        ActiveState.ActivateCode(code.Code.Id);
        return;
      }
      if (item.TryGetLanguage(out var language) && EditorKind.SeparateEditor == language.Capabilities.EditorKind)
      {
        try
        {
          ActiveState.OpenCodePreview(item, 500);
        }
        catch (Exception ex)
        {
          RhinoCode.Logger.Error($"Error previewing code | {ex}");
          NotifyError(Localization.LocalizeString("Error previewing code", 527));
        }
        ActiveState.ForceRefresh();
      }
      else
      {
        ActiveState.ForceRefresh();
      }
    }
    /// <summary>
    /// Activates the code holding the match and moves to the found position, then puts focus back
    /// on the search tray.
    /// </summary>
    private void OnSearchSelectionChanged(object sender, EventArgs e)
    {
      SearchTray.SearchMatchItem match = Browser.Search.SelectedItem;
      if (match != null)
      {
        Code code = ActiveState.FindCode(match.Reference)?.Code;
        if (code != null)
        {
          ActiveState.ActivateCode(code.Id);
          Codes.Editors.GotoFind(code, match.Reference.Position);
          Browser.Search.Focus();
        }
      }
    }
    private void OnExplorerSearchCriteriaChanged(ExplorerTrayCriteria criteria)
    {
      ActiveState.SetExplorerSearchCriteria(criteria);
    }
    /// <summary>
    /// The find path passes true to SetSearchCriteria and the replace path passes false; otherwise
    /// the two handlers match.
    /// </summary>
    private void OnSearchCriteriaChanged(SearchTrayCriteria criteria)
    {
      ActiveState.SetSearchCriteria(criteria, true);
    }
    private void OnSearchReplaceCriteriaChanged(SearchTrayCriteria criteria)
    {
      ActiveState.SetSearchCriteria(criteria, false);
    }
    private void OnHelpSearchCriteriaChanged(HelpTrayCriteria criteria)
    {
      ActiveState.SetHelpSearchCriteria(criteria);
    }
    /// <summary>
    /// A selected help template opens as a preview; any other selection only refreshes.
    /// </summary>
    private void OnHelpSelectionChanged(object sender, EventArgs e)
    {
      if (Browser.Help.SelectedCode is Template item)
      {
        ActiveState.OpenPreview(item);
      }
      else
      {
        ActiveState.Refresh();
      }
    }
    /// <summary>
    /// A global theme change becomes a style change, which reaches the window and controls through
    /// the style binding.
    /// </summary>
    private void OnActiveThemeChanged()
    {
      ActiveStyle.TriggerThemeChange();
    }
    /// <summary>
    /// Only reference-based breakpoints have a place to show; any other breakpoint clears the
    /// active reference.
    /// </summary>
    private void OnBreakpointSelectionChanged(DebugBreakpoint breakpoint)
    {
      if (breakpoint is CodeReferenceBreakpoint referenceBreakpoint)
      {
        ActiveState.ActiveReference = referenceBreakpoint.Reference;
      }
      else
      {
        ActiveState.ActiveReference = CodeReference.Empty;
      }
    }
    /// <summary>
    /// Copies the watch expressions into the active code's debug controls; this does nothing when
    /// there is no active code or it has no debug controls.
    /// </summary>
    private void OnConsoleWatchExpressionsChanged()
    {
      Code code = ActiveState.ActiveCode?.Code;
      if (code != null && code.HasDebugControls)
      {
        code.DebugControls.Expressions.Set(Console.VariableWatch.DebugView.GetExpressions());
      }
    }
    /// <summary>
    /// Clearing the call stack selection sets ExecFrame.Empty instead of null.
    /// </summary>
    private void OnCallStackSelectionChanged(ExecThread thread, ExecFrame frame)
    {
      ActiveState.ActiveExecFrame = frame ?? ExecFrame.Empty;
    }
    /// <summary>
    /// Toggles the selected context in the active code's locked set, adding it if absent and
    /// removing it if present.
    /// </summary>
    private void OnCallStackLockToggled(ContextIdentity contextId)
    {
      IStateCode activeCode = ActiveState.ActiveCode;
      if (activeCode != null)
      {
        if (activeCode.LockedContexts.Contains(contextId))
        {
          activeCode.LockedContexts.Remove(contextId);
        }
        else
        {
          activeCode.LockedContexts.Add(contextId);
        }
      }
    }
    #endregion
    #region layout
    /// <summary>
    /// Created in InitLayout and disposed in DeInitLayout.
    /// </summary>
    public DashboardPanel Dashboard { get; private set; }
    public WelcomePanel Welcome { get; private set; }
    public CodesPanel Codes { get; private set; }
    public ConsolePanel Console { get; private set; }
    public BrowserPanel Browser { get; private set; }
    public StatusPanel Status { get; private set; }
    /// <summary>
    /// Builds the menu and panels, then nests the splitters: the browser splitter holds the browser
    /// and the console splitter, and the console splitter holds the editing area above the console.
    /// The table rows are dashboard, splitters and status, and only the middle row grows with the
    /// window.
    /// </summary>
    private void InitLayout()
    {
      Menu = new MainMenuBar(this);

      Dashboard = new DashboardPanel(this);
      Welcome = new WelcomePanel(this);
      Codes = new CodesPanel(this);
      Console = new ConsolePanel(this);
      Browser = new BrowserPanel(this);
      Status = new StatusPanel(this);

      // The console splitter is built first, because the browser splitter takes it as its second
      // pane.
      _consoleSplitter = new ConsoleSplitter(Console);
      _browserSplitter = new BrowserSplitter(Browser, _consoleSplitter);

      Content = new TableLayout()
      {
        Rows = { Dashboard, new TableRow() { ScaleHeight = true, Cells = { _browserSplitter } }, Status }
      };
    }
    /// <summary>
    /// Needs the panels and splitters from InitLayout; DeInitLayoutEvents removes the same
    /// handlers.
    /// </summary>
    private void InitLayoutEvents()
    {
      // editor layout
      Codes.Editors.OpenedCode += OnEditorsOpenedCode;
      Codes.Editors.ErrorExpanded += OnEditorsErrorExpanded;
      Codes.Editors.EditContextChanged += OnEditorsEditContextChanged;
      // console layout
      Console.Diagnostics.SelectionChanged += OnConsoleMessagesSelectionChanged;
      Console.Breakpoints.DebugView.BreakpointSelectionChanged += OnBreakpointSelectionChanged;
      Console.VariableWatch.DebugView.ExpressionsChanged += OnConsoleWatchExpressionsChanged;
      Console.CallStack.DebugView.StackFrameSelectionChanged += OnCallStackSelectionChanged;
      Console.CallStack.DebugView.ContextLockToggled += OnCallStackLockToggled;
      // console splitter layout
      _consoleSplitter.Ready += OnConsoleSplitterReady;
      _consoleSplitter.Expanded += OnConsoleSplitterExpanded;
      _consoleSplitter.Reduced += OnConsoleSplitterReduced;
      // browser layout
      Browser.Project.SelectionChanged += OnProjectSelectionChanged;
      Browser.Project.ExpandError += OnBrowserExpandError;
      Browser.Explorer.SelectionChanged += OnExplorerSelectionChanged;
      Browser.Explorer.SearchCriteriaChanged += OnExplorerSearchCriteriaChanged;
      Browser.Explorer.ExpandError += OnBrowserExpandError;
      Browser.Templates.SelectionChanged += OnTemplatesSelectionChanged;
      Browser.Templates.ExpandError += OnBrowserExpandError;
      Browser.Examples.SelectionChanged += OnExamplesSelectionChanged;
      Browser.Examples.ExpandError += OnBrowserExpandError;
      Browser.Search.SelectionChanged += OnSearchSelectionChanged;
      Browser.Search.SearchCriteriaChanged += OnSearchCriteriaChanged;
      Browser.Search.SearchReplaceCriteriaChanged += OnSearchReplaceCriteriaChanged;
      Browser.Help.SelectionChanged += OnHelpSelectionChanged;
      Browser.Help.SearchCriteriaChanged += OnHelpSearchCriteriaChanged;
      // browser splitter layout
      _browserSplitter.Ready += OnBrowserSplitterReady;
      _browserSplitter.Expanded += OnBrowserSplitterExpanded;
      _browserSplitter.Reduced += OnBrowserSplitterReduced;
    }

    /// <summary>
    /// Only a standalone editor with the option set minimizes. It marks the minimize as pending,
    /// focuses the owner if that owner is a control without focus, waits 200 ms, and minimizes only
    /// if the mark is still set. A RecoverFromMinimize during the wait, such as a quick run
    /// returning to Idling, clears the mark and cancels the minimize.
    /// </summary>
    private async Task MinimizeOnExecute()
    {
      if (!LaunchOptions.Embedded && ActiveOptions.MinimizeOnExecute)
      {
        _moeState = MOEState.BeMinimized;

        if (Owner is Control control && !control.HasFocus)
        {
          control.Focus();
        }
        await Task.Delay(200);
        OnMinimizeOnExecute();
      }
    }
    /// <summary>
    /// A pending or done minimize is always undone. With none pending, it still runs only for a
    /// standalone editor with the option set. It resets the mark and refocuses a minimized window.
    /// </summary>
    private void RecoverFromMinimize()
    {
      if (MOEState.BeMinimized != _moeState)
      {
        if (LaunchOptions.Embedded || !ActiveOptions.MinimizeOnExecute)
        {
          return;
        }
      }
      _moeState = MOEState.BeVisible;
      OnRecoverFromExecute();
    }

    /// <summary>
    /// Shared between MinimizeOnExecute and RecoverFromMinimize, so that a recovery can overtake
    /// the delayed minimize.
    /// </summary>
    private enum MOEState { BeVisible, BeMinimized }
    private MOEState _moeState = MOEState.BeVisible;
    private void OnMinimizeOnExecute()
    {
      if (MOEState.BeMinimized == _moeState)
      {
        Minimize();
      }
    }
    /// <summary>
    /// Only a loaded, minimized window is refocused, through the base Focus.
    /// </summary>
    private void OnRecoverFromExecute()
    {
      if (Loaded && WindowState == WindowState.Minimized)
      {
        base.Focus();
      }
    }
    /// <summary>
    /// Removes the handlers added by InitLayoutEvents, so must run before DeInitLayout disposes the
    /// panels.
    /// </summary>
    private void DeInitLayoutEvents()
    {
      // browser splitter layout
      _browserSplitter.Ready -= OnBrowserSplitterReady;
      _browserSplitter.Expanded -= OnBrowserSplitterExpanded;
      _browserSplitter.Reduced -= OnBrowserSplitterReduced;
      // console splitter layout
      _consoleSplitter.Ready -= OnConsoleSplitterReady;
      _consoleSplitter.Expanded -= OnConsoleSplitterExpanded;
      _consoleSplitter.Reduced -= OnConsoleSplitterReduced;
      // browser layout
      Browser.Help.SearchCriteriaChanged -= OnHelpSearchCriteriaChanged;
      Browser.Help.SelectionChanged -= OnHelpSelectionChanged;
      Browser.Search.SearchReplaceCriteriaChanged -= OnSearchReplaceCriteriaChanged;
      Browser.Search.SearchCriteriaChanged -= OnSearchCriteriaChanged;
      Browser.Search.SelectionChanged -= OnSearchSelectionChanged;
      Browser.Examples.SelectionChanged -= OnExamplesSelectionChanged;
      Browser.Examples.ExpandError -= OnBrowserExpandError;
      Browser.Templates.SelectionChanged -= OnTemplatesSelectionChanged;
      Browser.Templates.ExpandError -= OnBrowserExpandError;
      Browser.Explorer.SearchCriteriaChanged -= OnExplorerSearchCriteriaChanged;
      Browser.Explorer.SelectionChanged -= OnExplorerSelectionChanged;
      Browser.Explorer.ExpandError -= OnBrowserExpandError;
      Browser.Project.SelectionChanged -= OnProjectSelectionChanged;
      Browser.Project.ExpandError -= OnBrowserExpandError;
      // console layout
      Console.Diagnostics.SelectionChanged -= OnConsoleMessagesSelectionChanged;
      Console.Breakpoints.DebugView.BreakpointSelectionChanged -= OnBreakpointSelectionChanged;
      Console.VariableWatch.DebugView.ExpressionsChanged -= OnConsoleWatchExpressionsChanged;
      Console.CallStack.DebugView.StackFrameSelectionChanged -= OnCallStackSelectionChanged;
      Console.CallStack.DebugView.ContextLockToggled -= OnCallStackLockToggled;
      // editor layout
      Codes.Editors.EditContextChanged -= OnEditorsEditContextChanged;
      Codes.Editors.OpenedCode -= OnEditorsOpenedCode;
      Codes.Editors.ErrorExpanded -= OnEditorsErrorExpanded;
    }
    /// <summary>
    /// Splitters release their targets before they are disposed. The command prompt is closed and
    /// cleared, so a later PromptCommands would build a new one. The panels, menu and content go
    /// last.
    /// </summary>
    private void DeInitLayout()
    {
      _browserSplitter.RemoveTargets();
      _browserSplitter.Dispose();
      _consoleSplitter.RemoveTargets();
      _consoleSplitter.Dispose();
      if (_prompt != null)
      {
        _prompt.Close();
        _prompt = null;
      }
      Status.Dispose();
      Browser.Dispose();
      Console.Dispose();
      Codes.Dispose();
      Welcome.Dispose();
      Dashboard.Dispose();

      Menu.Dispose();
      Content = null;
    }
    private ConsoleSplitter _consoleSplitter;
    private BrowserSplitter _browserSplitter;
    private EditorCommandPrompt _prompt;
    /// <summary>
    /// Vertical splitter with the console panel's tab tray as its second pane and an empty Panel as
    /// the first, which serves as the editing area. UpdateState swaps that panel's Content between
    /// the welcome and Codes panels. The minimum heights come from the theme.
    /// </summary>
    private class ConsoleSplitter : PanelSplitter<ConsolePanel.ConsolesTabTray>
    {
      public ConsoleSplitter(ConsolePanel consolePanel) : base
        (
          PanelSplitterTabTray.Panel2,
          consolePanel,
          new Panel { Content = null },
          Theme.MinConsoleHeight,
          Theme.MinCodeEditorHeight
        )
      {
        Orientation = Orientation.Vertical;
      }
      public Panel EditingArea => (Panel)Panel1;
    }
    /// <summary>
    /// Horizontal splitter with the browser panel's tab tray as its first pane and the console
    /// splitter as its second; the minimum widths come from the theme.
    /// </summary>
    private class BrowserSplitter : PanelSplitter<BrowserPanel.BrowsersTabTray>
    {
      public BrowserSplitter(BrowserPanel browserPanel, ConsoleSplitter splitter) : base
        (
          PanelSplitterTabTray.Panel1,
          browserPanel,
          splitter,
          Theme.MinBrowserWidth,
          Theme.MinCodeEditorWidth
        )
      {
        Orientation = Orientation.Horizontal;
      }
    }
    #endregion
    #region notifications
    /// <summary>
    /// The Show methods pass true as the last Notification argument and the Notify methods pass
    /// false; otherwise each pair builds the same kind. Setting ActiveNotification replaces
    /// whatever notification was active.
    /// </summary>
    public void ShowOk(string message)
    {
      ActiveState.ActiveNotification = new Notification(message, ControlTrayMessageKind.Ok, true);
    }
    public void ShowInfo(string message)
    {
      ActiveState.ActiveNotification = new Notification(message, ControlTrayMessageKind.Information, true);
    }
    public void ShowWarning(string message)
    {
      ActiveState.ActiveNotification = new Notification(message, ControlTrayMessageKind.Warning, true);
    }
    public void ShowError(string message)
    {
      ActiveState.ActiveNotification = new Notification(message, ControlTrayMessageKind.Error, true);
    }
    public void NotifyOk(string message)
    {
      ActiveState.ActiveNotification = new Notification(message, ControlTrayMessageKind.Ok, false);
    }
    public void NotifyInfo(string message)
    {
      ActiveState.ActiveNotification = new Notification(message, ControlTrayMessageKind.Information, false);
    }
    public void NotifyWarning(string message)
    {
      ActiveState.ActiveNotification = new Notification(message, ControlTrayMessageKind.Warning, false);
    }
    public void NotifyError(string message)
    {
      ActiveState.ActiveNotification = new Notification(message, ControlTrayMessageKind.Error, false);
    }
    /// <summary>
    /// A corrupt environment gets an error notification telling the user to restart the host
    /// process, carrying the context and exception; any other failure shows only its message.
    /// </summary>
    public void NotifyRestoreError(Code code, ContextIdentity contextId, Exception restoreEx)
    {
      if (restoreEx is CorruptEnvironException)
      {
        string message = $"Corrupt Environment. Restart {LaunchOptions.EditorHost.ProcessName}";
        ActiveState.ActiveNotification = new ErrorNotification(message, contextId, restoreEx);
      }
      else
      {
        NotifyError(restoreEx.Message);
      }
    }
    /// <summary>
    /// Shows the first diagnostic, with its reference and the exception. Nothing is shown for a
    /// null exception, an empty diagnosis, or a first diagnostic without a reference.
    /// </summary>
    public void NotifyCompileError(Code code, ContextIdentity contextId, CompileException compileEx)
    {
      if (compileEx == null)
      {
        return;
      }

      if (compileEx.Diagnosis.Any())
      {
        Diagnostic diagnostic = compileEx.Diagnosis.First();
        if (diagnostic.HasReference)
        {
          ActiveState.ActiveNotification = new RunErrorNotification(diagnostic.Message, contextId, diagnostic.Reference, ControlTrayMessageKind.Error, compileEx);
        }
      }
    }
    /// <summary>
    /// A corrupt environment inside the error goes to NotifyRestoreError instead. A compile error
    /// inside it uses its first diagnostic's reference and message; any other error points at
    /// execEx.Position within the code's URI. Platform errors appear as warnings, everything else
    /// as errors.
    /// </summary>
    public void NotifyExecuteError(Code code, ContextIdentity contextId, ExecuteException execEx, bool isPlatformError = false)
    {
      if (execEx.InnerException is CorruptEnvironException corruptEnv)
      {
        NotifyRestoreError(code, contextId, corruptEnv);
        return;
      }
      string message;
      CodeReference reference;
      if (execEx.InnerException is CompileException compileEx &&
          compileEx.Diagnosis.FirstOrDefault() is Diagnostic diagnostic)
      {
        reference = diagnostic.Reference;
        message = diagnostic.Message;
      }
      else
      {
        reference = new CodeReference(code.Uri, execEx.Position);
        message = execEx.Message;
      }
      ControlTrayMessageKind kind = isPlatformError ?
        ControlTrayMessageKind.Warning :
        ControlTrayMessageKind.Error;
      ActiveState.ActiveNotification = new RunErrorNotification(message, contextId, reference, kind, execEx);
    }
    public void ClearNotifications()
    {
      ActiveState.ActiveNotification = null;
    }
    /// <summary>
    /// Builds the command prompt once and keeps it, since it hides instead of closing; later calls
    /// show the same prompt again with empty text.
    /// </summary>
    public void PromptCommands()
    {
      if (_prompt == null)
      {
        _prompt = new EditorCommandPrompt(this) { HideOnClose = true };
      }

      _prompt.Show(string.Empty);

    }
    /// <summary>
    /// Returns true only when the box returns OK.
    /// </summary>
    public bool PromptMessage(string message)
    {
      return MessageBox.Show(this, message, Title, MessageBoxButtons.OK) == DialogResult.Ok;
    }
    public bool PromptWarningMessage(string message)
    {
      return MessageBox.Show(this, message, Title, MessageBoxButtons.OK, MessageBoxType.Warning) == DialogResult.Ok;
    }
    public bool PromptErrorMessage(string message)
    {
      return MessageBox.Show(this, message, Title, MessageBoxButtons.OK, MessageBoxType.Error) == DialogResult.Ok;
    }

    public DialogResult PromptQuestion(string message, MessageBoxType messageType = MessageBoxType.Question, bool defaultYes = false, bool showCancel = false)
    {
      return PromptQuestion(message, Title, messageType, defaultYes, showCancel);
    }
    /// <summary>
    /// Cancel appears only on request, and the default button is No unless defaultYes is set.
    /// </summary>
    public DialogResult PromptQuestion(string message, string caption, MessageBoxType messageType = MessageBoxType.Question, bool defaultYes = false, bool showCancel = false)
    {
      MessageBoxButtons buttons = showCancel ? MessageBoxButtons.YesNoCancel : MessageBoxButtons.YesNo;
      MessageBoxDefaultButton defaultButton = defaultYes ? MessageBoxDefaultButton.Yes : MessageBoxDefaultButton.No;
      return MessageBox.Show(this, message, caption, buttons, messageType, defaultButton);
    }
    #endregion notifications
    #region commands
    /// <summary>
    /// Offers every active command of the given type.
    /// </summary>
    public async Task PromptPickCommandAsync<TCommand>() where TCommand : BaseCommand
    {
      await PromptPickCommandAsync(ActiveCommands.OfType<TCommand>().ToArray());
    }
    public async Task PromptPickCommandAsync<TCommand>(IEnumerable<TCommand> commands) where TCommand : BaseCommand
    {
      await PromptPickCommandAsync(commands.ToArray());
    }
    /// <summary>
    /// With more than one command it shows a picker and waits until the picker finishes. With
    /// exactly one it runs that command directly, and with none it does nothing.
    /// </summary>
    private async Task PromptPickCommandAsync<TCommand>(TCommand[] commands) where TCommand : BaseCommand
    {
      if (commands.Count() > 1)
      {
        var prompt = new EditorCommandPrompt<TCommand>(this, commands);
        prompt.Show();

        await prompt.Yield();
      }
      else
      {
        commands.FirstOrDefault()?.Execute();
      }
    }
    /// <summary>
    /// The commands are attached to ActiveCommands only for the span of the pick and detached once
    /// it returns.
    /// </summary>
    public async Task PromptPickDynamicCommandAsync<TCommand>(IEnumerable<TCommand> commands) where TCommand : BaseCommand
    {
      TCommand[] cmds = commands.ToArray();
      foreach (var cmd in cmds)
      {
        ActiveCommands.Attach(cmd);
      }

      await PromptPickCommandAsync(cmds);

      foreach (var cmd in cmds)
      {
        ActiveCommands.Detach(cmd);
      }
    }
    #endregion
    #region value prompt
    /// <summary>
    /// Shows the value picker for the selector and completes when the prompt's Yield does; the
    /// selector then holds the result.
    /// </summary>
    public async Task PromptPickValueAsync<TSelector>(TSelector item) where TSelector : IPromptPickValueSelector
    {
      var prompt = new EditorValuePickerPrompt<TSelector>(this, item);
      prompt.Show();

      await prompt.Yield();
    }
    /// <summary>
    /// Same as PromptPickValueAsync, but with a prompt that asks for a value to be entered.
    /// </summary>
    public async Task PromptGetValueAsync<TSelector>(TSelector item) where TSelector : IPromptGetValueSelector
    {
      var prompt = new EditorValuePrompt<TSelector>(this, item);
      prompt.Show();

      await prompt.Yield();
    }
    #endregion
    #region model selectors
    /// <summary>
    /// Wraps each storage site in a prompt item. Picking an item sets its IsSelected flag, and
    /// GetSelectedSite returns the first flagged item's site, or null when nothing was picked.
    /// </summary>
    private sealed class StorageSiteSelector : IPromptPickValueSelector
    {
      private readonly Item[] _items;
      public static string DefaultPrompt = Localization.LocalizeString("Select Storage Site", 594);
      public string Prompt { get; }
      public StorageSiteSelector(string prompt = null)
      {
        _items = RhinoCode.StorageSites.Select(s => new Item(s)).ToArray();
        Prompt = prompt ?? DefaultPrompt;
      }
      public StorageSiteSelector(IEnumerable<IStorageSite> sites, string prompt = null)
      {
        _items = sites.Select(s => new Item(s)).ToArray();
        Prompt = prompt ?? DefaultPrompt;
      }
      public IEnumerable<PromptItem> GetValueItems()
      {
        return _items;
      }
      public IStorageSite GetSelectedSite()
      {
        return _items.Where(i => i.IsSelected).FirstOrDefault()?.Site;
      }

      /// <summary>
      /// Titled with the site's id name; the icon comes from the active theme only when the theme
      /// has the key.
      /// </summary>
      private sealed class Item : PromptItem
      {
        public Item(IStorageSite site)
        {
          Site = site;
          Title = site.Id.Name;
        }
        public override void UpdateTheme()
        {
          base.UpdateTheme();

          if (ThemeRegistry.ActiveTheme.TryGetIcon("editor.storageSite", out Icon icon, IconStyle.Default, IconSize.Compact))
          {
            Image = icon;
          }
        }
        /// <summary>
        /// The flag is never cleared, so if several items were selected, the first in array order
        /// wins.
        /// </summary>
        protected override void OnSelected()
        {
          base.OnSelected();
          IsSelected = true;
        }
        public IStorageSite Site { get; }
        public bool IsSelected { get; private set; }
      }
    }
    /// <summary>
    /// Uses the same selection rules as StorageSiteSelector. GetSelectedPlatform here returns a
    /// platform.
    /// </summary>
    private sealed class PlatformSelector : IPromptPickValueSelector
    {
      private readonly Item[] _items;
      public static string DefaultPrompt = Localization.LocalizeString("Select Platform", 597);
      public string Prompt { get; }
      public PlatformSelector(string prompt = null)
      {
        _items = RhinoCode.Platforms.Select(s => new Item(s)).ToArray();
        Prompt = prompt ?? DefaultPrompt;
      }
      public PlatformSelector(IEnumerable<IPlatform> platforms, string prompt = null)
      {
        _items = platforms.Select(s => new Item(s)).ToArray();
        Prompt = prompt ?? DefaultPrompt;
      }
      public IEnumerable<PromptItem> GetValueItems()
      {
        return _items;
      }
      public IPlatform GetSelectedPlatform()
      {
        return _items.Where(i => i.IsSelected).FirstOrDefault()?.Platform;
      }

      private sealed class Item : PromptItem
      {
        public Item(IPlatform platform)
        {
          Platform = platform;
          Title = platform.Id.Name;
        }
        public override void UpdateTheme()
        {
          base.UpdateTheme();

          if (ThemeRegistry.ActiveTheme.TryGetIcon("editor.platform", out Icon icon, IconStyle.Default, IconSize.Compact))
          {
            Image = icon;
          }
        }
        protected override void OnSelected()
        {
          base.OnSelected();
          IsSelected = true;
        }
        public IPlatform Platform { get; }
        public bool IsSelected { get; private set; }
      }
    }
    /// <summary>
    /// Uses the same selection rules as StorageSiteSelector. GetSelectedServer here returns a project
    /// server.
    /// </summary>
    private sealed class ProjectServerSelector : IPromptPickValueSelector
    {
      private readonly Item[] _items;
      public static string DefaultPrompt = Localization.LocalizeString("Select Project Type", 697);
      public string Prompt { get; }
      public ProjectServerSelector(string prompt = null)
      {
        _items = RhinoCode.ProjectServers.Select(s => new Item(s)).ToArray();
        Prompt = prompt ?? DefaultPrompt;
      }
      public ProjectServerSelector(IEnumerable<IProjectServer> servers, string prompt = null)
      {
        _items = servers.Select(s => new Item(s)).ToArray();
        Prompt = prompt ?? DefaultPrompt;
      }
      public IEnumerable<PromptItem> GetValueItems()
      {
        return _items;
      }
      public IProjectServer GetSelectedServer()
      {
        return _items.Where(i => i.IsSelected).FirstOrDefault()?.Server;
      }

      private sealed class Item : PromptItem
      {
        public Item(IProjectServer server)
        {
          Server = server;
          Title = server.Id.Name;
        }
        public override void UpdateTheme()
        {
          base.UpdateTheme();

          if (ThemeRegistry.ActiveTheme.TryGetIcon("editor.projectServer", out Icon icon, IconStyle.Default, IconSize.Compact))
          {
            Image = icon;
          }
        }
        protected override void OnSelected()
        {
          base.OnSelected();
          IsSelected = true;
        }
        public IProjectServer Server { get; }
        public bool IsSelected { get; private set; }
      }
    }
    /// <summary>
    /// With no sites argument, every registered storage site is a candidate.
    /// </summary>
    public Task<IStorageSite> SelectStorageSiteAsync(string prompt = null)
    {
      return SelectStorageSiteAsync(RhinoCode.StorageSites, prompt);
    }
    /// <summary>
    /// A storage site fixed in the launch options is returned without looking at the sites.
    /// Otherwise no sites reports an error and returns null, a single site is returned without a
    /// prompt, and several sites prompt the user, giving null if the prompt ends with no pick.
    /// </summary>
    public async Task<IStorageSite> SelectStorageSiteAsync(IEnumerable<IStorageSite> sites, string prompt = null)
    {
      if (LaunchOptions.StorageSite == null)
      {
        int count = sites.Count();
        if (count == 0)
        {
          NotifyError(Localization.LocalizeString("There are no registered storages", 596));
          return null;
        }
        else if (count == 1)
        {
          return sites.First();
        }
        else
        {
          var selector = new StorageSiteSelector(sites, prompt);
          await PromptPickValueAsync(selector);

          return selector.GetSelectedSite();
        }
      }
      else
      {
        return LaunchOptions.StorageSite;
      }
    }
    /// <summary>
    /// Narrows the candidates to the registered sites that match the URI.
    /// </summary>
    public Task<IStorageSite> SelectStorageSiteOfUriAsync(Uri uri, string prompt = null)
    {
      return SelectStorageSiteAsync(RhinoCode.StorageSites.OfUri(uri), prompt);
    }
    public Task<IStorageSite> SelectStorageSiteWhereCanOpenAsync<TParent>(string prompt = null)
    {
      return SelectStorageSiteAsync(RhinoCode.StorageSites.WhereCanOpen<TParent>(), prompt);
    }
    public Task<IPlatform> SelectPlatformAsync(string prompt = null)
    {
      return SelectPlatformAsync(RhinoCode.Platforms, prompt);
    }
    /// <summary>
    /// Same count rules as SelectStorageSiteAsync, without a launch option override.
    /// </summary>
    public async Task<IPlatform> SelectPlatformAsync(IEnumerable<IPlatform> platforms, string prompt = null)
    {
      int count = platforms.Count();
      if (count == 0)
      {
        NotifyError(Localization.LocalizeString("There are no registered platforms", 696));
        return null;
      }
      else if (count == 1)
      {
        return platforms.First();
      }
      else
      {
        var selector = new PlatformSelector(platforms, prompt);
        await PromptPickValueAsync(selector);

        return selector.GetSelectedPlatform();
      }
    }
    public Task<IProjectServer> SelectProjectServerAsync(string prompt = null)
    {
      return SelectProjectServerAsync(RhinoCode.ProjectServers, prompt);
    }
    /// <summary>
    /// Same count rules as SelectPlatformAsync, applied to project servers.
    /// </summary>
    public async Task<IProjectServer> SelectProjectServerAsync(IEnumerable<IProjectServer> servers, string prompt = null)
    {
      int count = servers.Count();
      if (count == 0)
      {
        NotifyError(Localization.LocalizeString("There are no registered servers", 698));
        return null;
      }
      else if (count == 1)
      {
        return servers.First();
      }
      else
      {
        var selector = new ProjectServerSelector(servers, prompt);
        await PromptPickValueAsync(selector);

        return selector.GetSelectedServer();
      }
    }
    #endregion model selectors
    #region property change
    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Defaults to the caller's name, but the update methods pass the model property names
    /// explicitly.
    /// </summary>
    private void OnPropertyChanged([CallerMemberName] string memberName = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
    }
    #endregion
  }
}
