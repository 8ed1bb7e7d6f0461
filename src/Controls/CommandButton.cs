/*
 * An icon button driven by a BaseCommand. The constructor binds the button's icon, tooltip,
 * enabled and highlighted state to the command, and releasing the mouse on an enabled button runs
 * the command. A theme refresh also sets the height to the active theme's icon height for the
 * chosen size.
 */
using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.Commands;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Controls;

internal class CommandButton : BaseIconView
{
  #region Properties

  /// <summary>
  /// Gets the associated command with this button.
  /// </summary>
  public BaseCommand Command { get; }

  #endregion

  #region Constructors

  public CommandButton(BaseCommand command, bool compact)
    : base(command.IconId, compact)
  {
    Command = command;
    // CreateBindings is virtual and is called from this constructor, so an override runs before
    // the subclass's own constructor body.
    CreateBindings(command);
  }

  #endregion

  #region Public Methods

  public override void UpdateTheme()
  {
    base.UpdateTheme();

    var theme = Themes.ThemeRegistry.ActiveTheme;
    var iconSize = theme.GetIconSize(IconSize.Default);
    var compactIconSize = theme.GetIconSize(IconSize.Compact);

    Height = Compact ? compactIconSize.Height : iconSize.Height;
  }

  #endregion

  #region Protected Methods

  protected virtual void CreateBindings(BaseCommand command)
  {
    this.Bind(b => b.IconId, command, c => c.IconId);
    this.Bind(b => b.ToolTip, command, c => c.Description);
    this.Bind(b => b.Enabled, command, c => c.Enabled);
    this.Bind(b => b.Highlighted, command, c => c.Highlighted);
  }

  protected override void OnMouseDown(MouseEventArgs e)
  {
    // Marks the press handled before the base call; the command runs only on release.
    e.Handled = true;
    base.OnMouseDown(e);
  }

  protected override void OnMouseUp(MouseEventArgs e)
  {
    if (Enabled)
    {
      Command.Execute();
      Hover = false;
    }

    base.OnMouseUp(e);
  }

  #endregion
}
