/*
 * Reflects a language load on the status tray: construction shows a loading message and progress
 * bar in the OK color, each load report replaces the message, and the tray is cleared once the
 * language status completes.
 */
using Eto.Forms;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;

namespace RhinoCodeEditor.Controls
{
  internal sealed class StatusTrayStatusResponder : ProgressStatusResponder
  {
    #region Members

    private readonly StatusTray _statusTray;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="StatusTrayStatusResponder"/> class.
    /// </summary>
    public StatusTrayStatusResponder(StatusTray statusTray, Rhino.Runtime.Code.Languages.LanguageSpec languageSpec)
    {
      _statusTray = statusTray;

      _statusTray.ShowMessage
        ($"Loading {languageSpec}", _statusTray.OkMessageColor);
      _statusTray.ShowProgress(_statusTray.OkMessageColor);
    }

    #endregion

    #region Methods

    public override void LoadProgressChanged(LanguageLoadProgressReport report)
    {
      _statusTray.ShowMessage(report.Message, _statusTray.OkMessageColor);
      // Runs a UI iteration so the message can be drawn; the null check lets this pass when no
      // Application instance exists.
      Application.Instance?.RunIteration();
    }

    public override void StatusChanged(ILanguage language, ProgressChangedEventArgs args)
    {
      if (language.Status.IsComplete)
      {
        _statusTray.ClearColor();
        _statusTray.ClearProgress();
      }
    }

    #endregion
  }
}
