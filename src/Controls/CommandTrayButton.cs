/*
 * A tray button that holds the command's CommandButton as its content and binds its Active state
 * to the command's highlight. It passes theme refreshes on to the inner button and clears the
 * button's hover when the pointer leaves the tray.
 */
using Eto.Forms;

using RhinoCodeEditor.Commands;

namespace RhinoCodeEditor.Controls;

internal class CommandTrayButton : ControlTrayButton
{
  #region Public Properties

  public CommandButton Button { get; protected set; }

  #endregion

  #region Constructors

  public CommandTrayButton(BaseCommand cmd, bool compact)
  {
    Button = cmd.CreateButton(compact);
    Content = Button;

    this.Bind(b => b.Active, cmd, c => c.Highlighted);
  }

  #endregion

  #region Public Methods

  public override void UpdateTheme()
  {
    base.UpdateTheme();
    Button.UpdateTheme();
  }

  #endregion

  #region Protected Methods

  protected override void OnMouseLeave(MouseEventArgs e)
  {
    base.OnMouseLeave(e);

    if (Button.Enabled)
    {
      Button.Hover = false;
    }
  }

  #endregion
}
