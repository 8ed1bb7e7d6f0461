/*
 * A search text box that debounces input: each text change raises TextChangedNoDelay at once and
 * restarts a timer, and the regular change notification is raised on the UI thread only after the
 * interval passes with no further typing. ShowError swaps in error colors and later restores the
 * colors saved before the swap.
 */
using System;

using Eto.Forms;
using Eto.Drawing;
using System.Timers;
using Rhino.ApplicationSettings;

using Rhino.UI;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Controls
{
  /// <summary>
  /// Represents a control that can be used to filter UI elements based on text input.
  /// </summary>
  internal class SearchBox : FlatTextBox
  {
    #region Members

    private readonly System.Timers.Timer _triggerTimer;

    private Color _errorTextColor = Colors.White;
    private Color _errorColor = Colors.Red;
    private Color _defaultTextColor;
    private Color _defaultBackgroundColor;

    #endregion


    #region Events

    public event EventHandler TextChangedNoDelay;

    #endregion

    #region Properties

    public bool AllowTextChanged { get; set; } = true;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="SearchBox"/> class.
    /// </summary>
    public SearchBox(double interval = 500d)
    {
      _triggerTimer = new System.Timers.Timer(interval);
      _triggerTimer.Elapsed += OnDelayedSearchElapsed;

      PlaceholderText = Localization.LocalizeString("Search", 646);
    }

    #endregion

    #region Methods
    
    public override void UpdateTheme()
    {
      base.UpdateTheme();

      var theme = ThemeRegistry.ActiveTheme;
      _defaultTextColor = theme.ActiveTextColor;   
      _errorTextColor = theme.MessageTextColor;
      _errorColor = theme.MessageErrorColor;   
    }

    public void ShowError(bool error)
    {
      if (error)
      {
        // Colors are saved only when the error look is not already showing, so repeated
        // ShowError(true) calls keep the original colors for restoring.
        if (TextColor != _errorTextColor)
        {
          _defaultTextColor = TextColor;
          TextColor = _errorTextColor;
        }

        if (BackgroundColor != _errorColor)
        {
          _defaultBackgroundColor = BackgroundColor;
          BackgroundColor = _errorColor;
        }
      }
      else
      {
        if (TextColor == _errorTextColor)
        {
          TextColor = _defaultTextColor;
        }

        if (BackgroundColor == _errorColor)
        {
          BackgroundColor = _defaultBackgroundColor;
        }
      }
    }

    #region Control overrides

    protected override void OnTextChanged(EventArgs e)
    {
      if (AllowTextChanged)
      {
        TextChangedNoDelay?.Invoke(this, e);

        // Stop then Start restarts the countdown; typing at 0, 100 and 200 ms with the default 500
        // ms interval gives one delayed notification near 700 ms.
        _triggerTimer.Stop();
        _triggerTimer.Start();
      }
    }

    #endregion

    #region Event Handlers

    private void OnDelayedSearchElapsed(object sender, ElapsedEventArgs e)
    {
      // Stopping makes the repeating timer fire once per pause in typing.
      _triggerTimer.Stop();

      // Elapsed runs on a worker thread, so the base notification is raised through the UI thread.
      Application.Instance.Invoke(() =>
      {
        base.OnTextChanged(new EventArgs());
      });
    }

    #endregion

    #endregion
  }
}
