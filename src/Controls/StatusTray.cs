using Eto.Forms;
using Eto.Drawing;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;

using RhinoCodeEditor.Themes;
using Rhino.UI;

namespace RhinoCodeEditor.Controls
{
  /// <summary>
  /// Status tray used for presenting running operations.
  /// </summary>
  internal class StatusTray : ControlTray
  {
    #region Properties

    public Color RestoreTrayColor { get; private set; }
    public Color RestoreProgressColor { get; private set; }
    public Color PlayTrayColor { get; private set; }
    public Color DebugTrayColor { get; private set; }
    public Color ProfileTrayColor { get; private set; }

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="StatusTray"/> class.
    /// </summary>
    public StatusTray()
    {
      // The progress strip sits on top, 3 px high and 35% of the tray width.
      ProgressBarLocation = TrayLocation.Top;
      ProgressBarWidthRatio = 0.35f;
      ProgressBarHeight = 3;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Creates a new <see cref="StatusTrayProgressReporter"/> associated with this <see cref="StatusTray"/>.
    /// </summary>
    /// <returns>The new <see cref="StatusTrayProgressReporter"/>.</returns>
    public StatusTrayProgressReporter CreateProgressReporter(bool enabled = true)
    {
      return new StatusTrayProgressReporter(this, enabled);
    }

    /// <summary>
    /// Creates a new <see cref="StatusTrayStatusResponder"/> associated with this <see cref="StatusTray"/>.
    /// </summary>
    /// <returns>The new <see cref="StatusTrayStatusResponder"/>.</returns>
    public StatusTrayStatusResponder CreateStatusResponder(LanguageSpec languageSpec)
    {
      return new StatusTrayStatusResponder(this, languageSpec);
    }

    #region IThemeable

    public override void UpdateTheme()
    {
      base.UpdateTheme();

      var theme = ThemeRegistry.ActiveTheme;

      DefaultBackgroundColor = theme.TrayColor;
      BackgroundColor = theme.TrayColor;

      OkMessageColor = theme.MessageOkColor;
      ErrorMessageColor = theme.MessageErrorColor;
      WarningMessageColor = theme.MessageWarningColor;
      InformationMessageColor = theme.MessageInfoColor;

      RestoreTrayColor = theme.MessageRestoreColor;
      // The restore progress colour is the restore tray colour with lightness doubled on dark
      // themes and halved on light ones. Example: L 0.3 gives 0.6 when dark and 0.15 when light.
      ColorHSL restoreProg = RestoreTrayColor.ToHSL();
      restoreProg.L = theme.IsDark ? restoreProg.L * 2.0f : restoreProg.L / 2.0f;
      RestoreProgressColor = restoreProg;

      PlayTrayColor = theme.MessagePlayColor;
      DebugTrayColor = theme.MessageDebugColor;
      ProfileTrayColor = theme.MessageProfileColor;
    }

    #endregion

    #endregion
  }
}
