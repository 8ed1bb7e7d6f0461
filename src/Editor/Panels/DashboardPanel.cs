/*
 * Builds the editor's tool bar and keeps it in step with options, editor state and style. One slot
 * on the left swaps between the run, debug run and continue buttons according to whether the code
 * can be debugged and whether a debug session is running. Option updates set the compact look of
 * the buttons and separators and the bar height, or collapse the bar when it is hidden. Style
 * updates place the panel of a dashboard controller, when the active style has one, in the extras
 * area on the right and refresh it.
 */
using CommandButton = RhinoCodeEditor.Editor.Controls.CommandButton;
using CommandTrayButton = RhinoCodeEditor.Editor.Controls.CommandTrayButton;
using Eto.Forms;
using Eto.Drawing;

using Rhino.Runtime.Code;

using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Editor.Commands;
using RhinoCodeEditor.Editor.Controls;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Editor.Panels
{
  #region panel
  internal sealed class DashboardPanel : ControlTray, IOptionsControl, IStatedControl, IStyledControl
  {
    #region Run controlbar
    private readonly CommandButton _runButton;
    private readonly CommandButton _runDebugButton;
    private readonly CommandButton _runDebugContinueButton;
    private readonly CommandButton _publishButton;
    /// <summary>
    /// Holds exactly one of the three run buttons at a time, as chosen by RefreshRunCommands.
    /// </summary>
    private readonly ButtonContainer _runContainer;

    private readonly Separator _extrasSeparator;

    #endregion

    #region style controlbar
    private readonly Panel _extras;
    private readonly bool _embedded;
    private bool _hasControlsMenu;
    private bool _compact;
    /// <summary>
    /// The last debug flags applied, kept so that an editing state with no active code leaves the
    /// run button as it was.
    /// </summary>
    private bool _canDebug;
    private bool _inDebug;
    #endregion

    /// <summary>
    /// The editor's tool bar: the file commands and the run button on the left; the host's
    /// extra controls and the publish button on the right.
    /// </summary>
    public DashboardPanel(RCE rce)
      {
      _embedded = rce.LaunchOptions.Embedded;
      var commands = rce.ActiveCommands;

      _runButton = (CommandButton)commands.Find<CodeRunCommand>().CreateButton();
      _runDebugButton = (CommandButton)commands.Find<CodeRunDebugCommand>().CreateButton();
      _runDebugContinueButton = (CommandButton)commands.Find<DebugContinueCommand>().CreateButton();
      _publishButton = (CommandButton)commands.Find<ProjectPublishCommand>().CreateButton();
      _runContainer = new ButtonContainer(false) { Content = _runButton };

      _extras = new Panel { Visible = false };
      _extrasSeparator = new Separator { Visible = false };

      Height = Theme.DashboardHeight;

      LeftTray.AddToTray(commands.Find<CodeNewCommand>().CreateButton());
      LeftTray.AddToTray(commands.Find<CodeOpenCommand>().CreateButton());
      LeftTray.AddToTray(commands.Find<CodeSaveCommand>().CreateButton());
      // Save All is only offered when the editor is not embedded.
      if (!_embedded)
        LeftTray.AddToTray(commands.Find<CodesSaveAllCommand>().CreateButton());
      LeftTray.AddToTray(new Separator());
      LeftTray.AddToTray(_runContainer);

      RightTray.AddToTray(_extras);
      RightTray.AddToTray(_extrasSeparator);
      RightTray.AddToTray(_publishButton);
      }

    #region options
    OptionsScope IOptionsControl.OptionsScope { get; } = OptionsScope.LayoutOptions;

    void IOptionsControl.UpdateOptions(RCE rce)
      {
      var visible = rce.ActiveOptions.ShowDashboard;
      var compact = rce.ActiveOptions.CompactDashboard;
      if (visible)
        {
        // The buttons and separators are updated only when the compact setting differs from the
        // last one applied; separators in the trays also take the new value.
        if (_compact != compact)
          {
          _compact = compact;

          _runButton.Compact = compact;
          _runDebugButton.Compact = compact;
          _runDebugContinueButton.Compact = compact;

          _publishButton.Compact = compact;
          foreach (var item in LeftTray.Items)
            {
            if (item is CommandButton command)
              command.Compact = compact;
            else if (item is Separator separator)
              separator.Compact = compact;
            }
          foreach (var item in RightTray.Items)
            {
            if (item is CommandButton command)
              command.Compact = compact;
            else if (item is Separator separator)
              separator.Compact = compact;
            }
          }

        LeftTray.Visible = true;
        RightTray.Visible = true;

        Height = _compact ? Theme.DashboardCompactHeight : Theme.DashboardHeight;

        if (_hasControlsMenu)
          rce.ActiveStyle.ControlBoard.DashboardController.Refresh(ThemeRegistry.ActiveTheme, _compact);
        }
      else
        {
        LeftTray.Visible = false;
        RightTray.Visible = false;

        // When hidden, the trays are hidden and the bar shrinks to a height of one rather than
        // zero.
        Height = 1;
        }
      }
    #endregion

    #region view
    StateScope IStatedControl.StateScope { get; } = StateScope.CurrentStateChange | StateScope.ActiveCodeChange |
      StateScope.CodeDebuggerChange | StateScope.AnyProjectChange;

    void IStatedControl.UpdateState(RCE rce)
      {
      var state = rce.ActiveState;
      switch (state.CurrentState)
        {
        case EditorState.EditingCode:
          // With code open, the debug run button follows whether that code can be debugged and no
          // session is running; without it, the previous flags are kept.
          if (state.ActiveCode?.Code is Rhino.Runtime.Code.Code code)
            RefreshRunCommands(code.CanDebug, false);
          else
            RefreshRunCommands(_canDebug, _inDebug);
          break;

        case EditorState.DebuggingCode:
          RefreshRunCommands(true, true);
          break;

        default:
          RefreshRunCommands(false, false);
          break;
        }

      // The publish button is shown only while a project is open.
      _publishButton.Visible = state.HasProject;
      }
    #endregion

    #region theme
    StyleScope IStyledControl.StyleScope { get; } = StyleScope.Branding;

    void IStyledControl.UpdateStyle(RCE rce)
      {
      base.UpdateTheme();

      _runButton?.UpdateTheme();
      _runDebugButton?.UpdateTheme();
      _runDebugContinueButton?.UpdateTheme();

      _publishButton?.UpdateTheme();

      var dashboard = rce.ActiveStyle.ControlBoard?.DashboardController;
      if (dashboard is not null)
        {
        // The controller's panel is placed in the extras area only the first time a controller is
        // found; later calls only refresh it with the theme and compact setting.
        if (!_hasControlsMenu)
          {
          // only populate the extras panel if this is the first time
          _hasControlsMenu = true;
          _extras.Content = dashboard.Panel;
          _extras.Visible = true;
          }

        _extrasSeparator.Visible = true;
        _extrasSeparator.Compact = _compact;
        dashboard.Refresh(ThemeRegistry.ActiveTheme, _compact);
        }
      else
        {
        // With no dashboard controller the extras area and its separator are removed, so a later
        // controller is placed again.
        _hasControlsMenu = false;
        _extras.Content = null;
        _extras.Visible = false;
        _extrasSeparator.Visible = false;
        }
      }
    #endregion

    #region methods
    private void RefreshRunCommands(bool canDebug, bool inDebug)
      {
      _canDebug = canDebug;
      _inDebug = inDebug;
      if (_runContainer is null)
        return;

      // Continue takes priority over debug run, which takes priority over plain run; for example
      // canDebug true and inDebug false shows the debug run button.
      if (_inDebug)
        _runContainer.Content = _runDebugContinueButton;
      else if (_canDebug)
        _runContainer.Content = _runDebugButton;
      else
        _runContainer.Content = _runButton;
      }
    #endregion

    protected override void Dispose(bool disposing)
      {
      if (disposing)
        {
        // The controller's panel is detached from the extras area before the base disposal runs.
        _extras.Content = null;
        }
      base.Dispose(disposing);
      }
    }
  #endregion
}
