/*
 * Drives the status tray from progress reports during package restore. While disabled it only
 * remembers the latest message; Begin enables it, shows the restore banner and replays that
 * message. A completed report clears the tray whether or not the reporter is enabled.
 */
using Rhino.UI;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;

using Eto.Forms;

namespace RhinoCodeEditor.Controls
{
  internal sealed class StatusTrayProgressReporter : ContextProgressReporter
  {
    #region Members

    private readonly StatusTray _statusTray;
    private bool _enabled;
    private string _lastMessage = string.Empty;

    #endregion

    #region Constructors

    public StatusTrayProgressReporter(StatusTray statusTray, bool enabled = true) : base(false)
    {
      _statusTray = statusTray;
      _enabled = enabled;

      if (_enabled)
      {
        BeginRestoreProgress();
      }
    }

    #endregion

    #region Methods

    public void Begin()
    {
      // Calling Begin again once enabled does nothing.
      if (_enabled) return;

      _enabled = true;
      BeginRestoreProgress();
      UpdateStatusBar(_lastMessage);
    }

    public override void Report(ProgressReport report)
    {
      // Reports the base class treats as silent change nothing, not even on completion.
      if (base.IsSilent(report)) return;

      if (report.IsComplete)
        Application.Instance.Invoke(() =>
        {
          _statusTray.ClearColor();
          _statusTray.ClearProgress();
        });
      else if (_enabled)
        UpdateStatusBar(report.Message);
      else
        _lastMessage = report.Message;
    }

    private void BeginRestoreProgress()
    {
      _statusTray.ShowMessage(Localization.LocalizeString("Restoring Packages", 49), _statusTray.RestoreTrayColor);
      _statusTray.ShowProgress(_statusTray.RestoreProgressColor);
    }

    private void UpdateStatusBar(string message)
    {
      Application.Instance.Invoke(() =>
      {
        _statusTray.ShowMessage(message);
        _statusTray.ShowProgress(_statusTray.RestoreProgressColor);
        // Runs one UI loop iteration so the new message can be drawn before Report returns.
        Application.Instance.RunIteration();
      });
    }

    #endregion
  }
}
