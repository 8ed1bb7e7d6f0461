/*
 * Runs the editor's status bar. It follows editor state: it colours the bar while playing,
 * debugging or profiling, shows the active language or debugger frame, the project server name,
 * and notifications. It switches the left tray between the default set (0), markdown tools (1) and
 * compact toggles (2). Logged messages at Debug level or above highlight the logs button.
 */
using CommandButton = RhinoCodeEditor.Editor.Controls.CommandButton;
using CommandTrayButton = RhinoCodeEditor.Editor.Controls.CommandTrayButton;
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Editor.Commands;
using RhinoCodeEditor.Editor.Controls;
using RhinoCodeEditor.Extensions;
using RhinoCodeEditor.Themes;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Logging;
using Rhino.Runtime.Code.Registry;
using System;
using ControlTray = RhinoCodeEditor.Controls.ControlTray;

namespace RhinoCodeEditor.Editor.Panels
{
  /// <summary>
  /// A status bar that reacts to option, state and style updates from the editor.
  /// </summary>
  internal class StatusPanel : StatusTray, IOptionsControl, IStatedControl, IStyledControl
  {
    private readonly ControlTray.Tray _markdownTray;
    private readonly OpenRhinoCodeLogsCommand _openRhinoCodeLogsCommand;
    private readonly CommandTrayButton _openLoggerButton;
    private readonly ShowMarkdownPreviewCommand _showMarkdownPreview;
    private readonly ShowMarkdownEditorCommand _showMarkdownEditor;
    private readonly CommandTrayButton _showMarkdownPreviewButton;
    private readonly CommandTrayButton _showMarkdownEditorButton;
    private readonly Separator _languageIdSeparator;

    /// <summary>
    /// True when the compact browser or compact console option is on, which selects tray 2.
    /// </summary>
    private bool _showCompactTray;
    /// <summary>
    /// The notification on display now. Its Id is used to skip showing the same notification twice.
    /// </summary>
    private Notification _notif;

    public bool HasLogs
    {
      // Stored as the highlight on the open-logs command, so every button for that command shows
      // it.
      get => _openRhinoCodeLogsCommand.Highlighted;
      set => _openRhinoCodeLogsCommand.Highlighted = value;
    }

    public class StatusButton : CommandTrayButton
    {
      /// <summary>
      /// Status buttons are sized to the compact icon width and the tray height on every theme
      /// update.
      /// </summary>
      public StatusButton(BaseCommand cmd) : base(cmd, true)
      {
        MarkerAlignment = VerticalAlignment.Stretch;
        MarkerThickness = 1;
      }

      public override void UpdateTheme()
      {
        base.UpdateTheme();
        var theme = ThemeRegistry.ActiveTheme;
        Width = theme.GetIconSize(IconSize.Compact).Width;
        Height = Theme.TrayHeight;
      }
    }

    /// <summary>
    /// The status bar: the active code's language and the project's server on the left, the
    /// notification and the logs button on the right. Tray 1 holds the markdown preview and
    /// editor switches; tray 2 the compact browser and console toggles.
    /// </summary>
    public StatusPanel(RCE rce)
    {
      var commands = rce.ActiveCommands;
      Height = Theme.TrayHeight;
      DisplayPointerCursor = false;
      TopBorderThickness = 1;

      _languageId = new ControlTray.TrayLabel();
      _languageIdSeparator = new Separator(true) { Visible = false };
      _projectId = new ControlTray.TrayLabel();
      LeftTray.AddToTray(_languageId, false);
      LeftTray.AddToTray(_languageIdSeparator, false);
      LeftTray.AddToTray(_projectId, false);

      _showMarkdownPreview = commands.Find<ShowMarkdownPreviewCommand>();
      _showMarkdownEditor = commands.Find<ShowMarkdownEditorCommand>();
      _showMarkdownPreviewButton = new StatusButton(_showMarkdownPreview);
      _showMarkdownEditorButton = new StatusButton(_showMarkdownEditor);
      _markdownTray = CreateLeftTray();
      _markdownTray.AddToTray(_showMarkdownEditorButton, false);
      _markdownTray.AddToTray(_showMarkdownPreviewButton, false);

      // Tray 2 is made by the first options update.
      CreateLeftTray();

      // Stays hidden until a notification that does not dismiss itself is shown.
      _statusMessageDismissButton = (CommandButton)commands.Find<DismissNotificationCommand>().CreateButton(true);
      _statusMessageDismissButton.Visible = false;
      RightMessageTray.AddToTray(_statusMessageDismissButton, false);

      _openRhinoCodeLogsCommand = commands.Find<OpenRhinoCodeLogsCommand>();
      _openLoggerButton = new StatusButton(_openRhinoCodeLogsCommand);
      RightTray.AddToTray(_openLoggerButton, false);

      // Unhooked in Dispose.
      Rhino.Runtime.Code.RhinoCode.Logger.MessageLogged += OnLogMessageLogged;
    }

    private readonly ControlTray.TrayLabel _languageId;
    private readonly ControlTray.TrayLabel _projectId;
    private readonly CommandButton _statusMessageDismissButton;

    private void ShowStatusMessage(
      string message,
      ControlTrayMessageKind kind,
      bool dismissButton)
    {
      ShowMessage(message, kind);

      // The dismiss button is changed only when the message text is being displayed.
      if (DisplayMessageText)
        _statusMessageDismissButton.Visible = dismissButton;
    }

    OptionsScope IOptionsControl.OptionsScope => OptionsScope.Branding | OptionsScope.Prompts | OptionsScope.Console;

    void IOptionsControl.UpdateOptions(RCE rce)
    {
      bool compactBrowser = rce.ActiveOptions.CompactBrowser;
      bool compactConsole = rce.ActiveOptions.CompactConsole;

      _showCompactTray = compactBrowser || compactConsole;

      // Tray 2 is rebuilt on every options update so its buttons match the current compact
      // settings.
      CreateCompactTray(rce, compactBrowser, compactConsole);
      SetLeftTray(GetTrayIndex());
    }

    StateScope IStatedControl.StateScope => StateScope.AnyState;

    void IStatedControl.UpdateState(RCE rce)
    {
      var state = rce.ActiveState;
      var code = state.ActiveCode?.Code;
      var project = state.ActiveProject?.Project;
      var chg = state.CurrentChange;

      UpdateProjectInfo(project);

      switch (state.CurrentState)
      {
        case EditorState.Initializing:
        case EditorState.Idling:
          // Idle or initializing shows tray 0 or tray 2 and clears the colour, progress and
          // language.
          SetLeftTray(GetTrayIndex());
          ClearColor();
          ClearProgress();
          ClearStatusLanguage();
          UpdateNotification(state.ActiveNotification);
          break;

        case EditorState.EditingCode:
          // Markdown code shows the markdown tray (index 1). Other languages show the default or
          // compact tray.
          SetLeftTray(code is not null && LanguageSpec.Markdown.Matches(code.Language.Id) ? 1 : GetTrayIndex());
          ClearColor();
          ClearProgress();
          UpdateNotification(state.ActiveNotification);
          if (code is not null)
            UpdateStatusLanguage(code);
          else
            ClearStatusLanguage();
          break;

        case EditorState.RestoringCode:
          // While restoring, only the dismiss button is hidden. Everything else stays as it was.
          _statusMessageDismissButton.Visible = false;
          break;

        case EditorState.PlayingCode:
        case EditorState.PlayingForeverCode:
          ShowColor(PlayTrayColor);
          // While running, a missing notification leaves the current message on screen.
          UpdateNotification(state.ActiveNotification, false);
          break;

        case EditorState.DebuggingCode:
          ShowColor(DebugTrayColor);
          UpdateNotification(state.ActiveNotification, false);

          // When the debugger has a frame and the console is hidden, the frame's context name
          // takes the language label's place.
          if (chg.Code.DebuggerFrame != ExecFrame.Empty && !rce.ActiveOptions.ShowConsole)
            UpdateStatusMessage(chg.Code.DebuggerFrame);
          else
            UpdateStatusLanguage(code);

          break;

        case EditorState.ProfilingCode:
          ShowColor(ProfileTrayColor);
          UpdateNotification(state.ActiveNotification, false);
          break;
      }
    }

    StyleScope IStyledControl.StyleScope => StyleScope.Branding;

    void IStyledControl.UpdateStyle(RCE rce)
    {
      UpdateTheme();

      // The notification is shown again after a theme change so its text and button get the new
      // style.
      if (_notif is { } notif)
        ShowStatusMessage(notif.Message, notif.NotificationKind, !notif.AutoDismiss);
    }

    private int GetTrayIndex()
    {
      return _showCompactTray ? 2 : 0;
    }

    private void CreateCompactTray(RCE rce, bool compactBrowser, bool compactConsole)
    {
      ControlTray.Tray togglesTray;

      void AddToToggleTray<T>() where T : BaseCommand
      {
        var cmd = rce.ActiveCommands.Find<T>();
        togglesTray.AddToTray(new StatusButton(cmd), false);
      }

      // The old tray 2 is removed before the new one is made, so updates replace it rather than
      // add another.
      RemoveLeftTray(2);

      togglesTray = CreateLeftTray();

      if (compactBrowser)
      {
        // The explorer toggle uses the command's own button rather than a StatusButton, and is
        // left out when the editor is embedded.
        if (!rce.LaunchOptions.Embedded)
          togglesTray.AddToTray(rce.ActiveCommands.Find<ToggleExplorerTrayCommand>().CreateButton(true), false);
        
        AddToToggleTray<ToggleSearchTrayCommand>();
        AddToToggleTray<ToggleTemplatesTrayCommand>();
        AddToToggleTray<ToggleExamplesTrayCommand>();
        AddToToggleTray<ToggleHelpTrayCommand>();
      }

      if (compactConsole)
      {
        // A separator goes between the two groups only when both are shown.
        if (compactBrowser)
          togglesTray.AddSeparatorToTray(true);

        AddToToggleTray<ToggleTerminalTrayCommand>();
        AddToToggleTray<ToggleDiagnosticsTrayCommand>();
        AddToToggleTray<ToggleDebuggerBreakpointsTrayCommand>();
        AddToToggleTray<ToggleDebuggerVariablesTrayCommand>();
        AddToToggleTray<ToggleDebuggerVariableWatchTrayCommand>();
        AddToToggleTray<ToggleDebuggerCallStackTrayCommand>();
      }

      // Force a refresh, because it's not happening automatically.
      togglesTray.UpdateTheme();
    }

    private void OnLogMessageLogged(object sender, LoggerWriteEventArgs e)
    {
      // Only these four levels set HasLogs. Other levels leave it unchanged.
      switch (e.Level)
      {
        case LogLevel.Debug:
        case LogLevel.Warning:
        case LogLevel.Error:
        case LogLevel.Critical:
          // The update is posted to the UI thread, because the logger event may not be raised
          // there.
          Application.Instance.InvokeAsync(() => HasLogs = true);
          break;
      }
    }

    private void UpdateStatusLanguage(Rhino.Runtime.Code.Code code)
    {
      _languageId.Text = code.Language.GetDetailedTitle();
      _languageIdSeparator.Visible = true;
      _languageId.UpdateTheme();
      _languageIdSeparator.UpdateTheme();
      return;
    }

    private void UpdateStatusMessage(ExecFrame execFrame)
    {
      // Shows the debugger frame's context name in the language label.
      _languageId.Text = execFrame.ContextId.Name;
      _languageIdSeparator.Visible = true;
      _languageId.UpdateTheme();
      _languageIdSeparator.UpdateTheme();
      return;
    }

    private void UpdateNotification(Notification notification, bool clearMessage = true)
    {
      if (notification is not null)
      {
        var newNotif = notification;

        // The same notification, by Id, is not shown again.
        if (_notif is { } notif && notif.Id == newNotif.Id)
          return;

        // Error notifications that carry an exception are not shown in the status bar.
        if (newNotif is ErrorNotification { Exception: not null })
          return;

        _notif = newNotif;
        ShowStatusMessage(newNotif.Message, newNotif.NotificationKind, !newNotif.AutoDismiss);
      }
      else
      {
        _notif = null;
        
        // While code is running the message is left alone when no notification is given. Otherwise
        // it is cleared.
        if (clearMessage)
          ClearMessage();
      }
    }

    private void UpdateProjectInfo(Rhino.Runtime.Code.Projects.IProject project)
    {
      if (project is null)
      {
        // With no project the name is cleared and the label is not re-themed.
        _projectId.Text = string.Empty;
        return;
      }

      _projectId.Text = project.Server.Id.Name;
      _projectId.UpdateTheme();
    }

    private void ClearStatusLanguage()
    {
      _languageId.Text = string.Empty;
      _languageIdSeparator.Visible = false;
      _languageId.UpdateTheme();
      _languageIdSeparator.UpdateTheme();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
        Rhino.Runtime.Code.RhinoCode.Logger.MessageLogged -= OnLogMessageLogged;

      base.Dispose(disposing);
    }
  }
}
