/*
 * A terminal that mirrors the shared code logger while Listening is on: enabling writes the
 * logger's existing text and subscribes to new messages, disabling unsubscribes and wipes the
 * display.
 */
using Eto.Forms;
using Eto.Drawing;

using Rhino.Runtime.Code;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Controls
{
  internal sealed class LogsTerminal : Terminal, IThemeable
  {
    #region Members

    private bool _listening;

    #endregion

    #region Properties

    public new Color BackgroundColor
    { 
      get => base.BackgroundColor;
      set => base.BackgroundColor = value;
    }
    public override string Text => base.Text;
    public bool Listening
    {
      get => _listening;
      set
      {
        // Guards against subscribing twice, which would print each message twice.
        if (value == _listening) return;

        if (value)
        {
          WriteLine(RhinoCode.Logger.Text);
          RhinoCode.Logger.MessageLogged += LogWritten;
        }
        else
        {
          RhinoCode.Logger.MessageLogged -= LogWritten;
          ClearText();
        }

        _listening = value;
      }
    }

    #endregion

    #region Methods

    public void CopyLogs()
    {
      CopyText();
    }

    public void ClearLogs()
    {
      ClearText();
    }

    #region IThemeable

    public override void UpdateTheme()
    {
      BackgroundColor = ThemeRegistry.ActiveTheme.FieldColor;
    }

    #endregion

    #region Event Handlers

    private void LogWritten(object sender, Rhino.Runtime.Code.Logging.LoggerWriteEventArgs e)
    {
      // Messages are posted to the UI thread with InvokeAsync, so logging does not wait for the
      // terminal to update.
      Application.Instance.InvokeAsync(() =>
      {
        WriteLine(e.FormattedMessage);
      });
    }

    #endregion

    #endregion
  }
}
