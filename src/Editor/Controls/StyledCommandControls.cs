/*
 * Adapts the shared command button, tool item and tray button to the editor's theme styling. It
 * also builds a dialog status tray with fixed height, borders and spacing that can offer a command
 * for opening logs.
 */
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Editor.Controls
{
  #region Command Controls

  internal sealed class CommandButton : RhinoCodeEditor.Controls.CommandButton, IStyledControl
  {
    public StyleScope StyleScope { get; } = StyleScope.Theme;
    public CommandButton(Commands.BaseCommand command, bool compact = false) : base(command, compact) { }
    public void UpdateStyle(RCE rce) => UpdateTheme();
  }

  internal class CommandToolItem : RhinoCodeEditor.Controls.CommandToolItem, IStyledControl
  {
    public StyleScope StyleScope { get; protected set; } = StyleScope.Theme;
    public CommandToolItem(Commands.BaseCommand command) : base(command) { }
    public virtual void UpdateStyle(RCE rce) => UpdateTheme();
  }

  internal abstract class CommandTrayButton : RhinoCodeEditor.Controls.CommandTrayButton
  {
    public StyleScope StyleScope { get; protected set; } = StyleScope.Theme;
    public CommandTrayButton(Commands.BaseCommand cmd, bool compact) : base(cmd, compact) { }

    public override void UpdateTheme()
    {
      base.UpdateTheme();
    }
  }

  #endregion

  #region Tray

  internal sealed class DialogStatusTray : RhinoCodeEditor.Controls.StatusTray
  {
    /// <summary>
    /// showOpenLogs only controls whether the log buttons are added; the layout settings apply
    /// either way.
    /// </summary>
    public DialogStatusTray(RCE rce, bool showOpenLogs = true)
    {
      Height = Theme.TrayHeight;
      DisplayPointerCursor = false;
      TopBorderThickness = 1;
      LeftTraysSpacing = 8;
      LeftTraysPadding = 8;
      RightTraysSpacing = 8;
      RightTraysPadding = 8;

      if (showOpenLogs)
      {
        // The logs command is looked up among the editor's active commands. A separate button is
        // created for each tray, and the message-tray button is placed after a separator.
        Commands.OpenRhinoCodeLogsCommand openLogsCmd
          = rce.ActiveCommands.Find<Commands.OpenRhinoCodeLogsCommand>();

        RightMessageTray.AddSeparatorToTray(true);
        RightMessageTray.AddToTray(openLogsCmd.CreateButton(true), false);
        RightTray.AddToTray(openLogsCmd.CreateButton(true), false);
      }
    }
  }

  #endregion
}
