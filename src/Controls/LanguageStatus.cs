/*
 * Shows one language's initialization state as a list item: its id, a progress bar while it loads,
 * then a success or error icon with a message. The constructor picks the first state from the
 * language status and subscribes to StatusChanged only when loading is still under way; the
 * handler and Dispose remove that subscription. Icons are fetched in UpdateTheme, so the Show
 * helpers use whatever icons are cached at that moment.
 */
using System;

using Eto.Forms;
using Eto.Drawing;

using Rhino.Runtime.Code.Languages;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Controls {
  /// <summary>
  /// Represents a panel UI element that renders information about the status of a language
  /// either when it is loading or errored.
  /// </summary>
  internal class LanguageStatus : ControlListItem
  {
    #region Members

    private readonly ProgressBar _pbar;
    private readonly Label _statusMessage;
    /// <summary>
    /// Cached theme icons, null until UpdateTheme finds them.
    /// </summary>
    private Image _okImage;
    private Image _errorImage;

    #endregion

    #region Properties

    /// <summary>
    /// Gets the language.
    /// </summary>
    public ILanguage Language { get; }
    /// <summary>
    /// Gets a value indicating whether an error occured during <see cref="Language"/> initialization.
    /// </summary>
    public bool HasError { get; private set; }

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="LanguageStatus"/> class.
    /// </summary>
    /// <param name="lang">Language object that has a Status.</param>
    public LanguageStatus(ILanguage lang)
    {
      // MaxValue 100 matches the percentage computed from the status progress.
      _pbar = new ProgressBar() { MaxValue = 100, Width = 400, Height = 6 };
      _statusMessage = new Label();

      Selectable = false;

      Language = lang;

      if (Language.Status.IsComplete)
      {
        if (Language.Status.IsReady)
        {
          ShowSuccess();
        }
        else
        {
          ShowError();
        }
      }
      else
      {
        ShowProgress();
        Language.Status.StatusChanged += LanguageStatusChanged;
      }

      Content = new StackLayout
      {
        Items = 
        {
          new Label { Text = Language.Id.ToString(), TextColor = Colors.DarkGray},
          new StackLayout { 
            Orientation = Orientation.Horizontal, 
            HorizontalContentAlignment = HorizontalAlignment.Left,
            VerticalContentAlignment = VerticalAlignment.Center,
            AlignLabels = true, 
            Spacing = 5,  
            Items = 
            { 
              m_imageContainer, 
              _statusMessage 
            } 
          },
          _pbar,
        },
        AlignLabels = true,
        HorizontalContentAlignment = HorizontalAlignment.Center,
        VerticalContentAlignment = VerticalAlignment.Top,
        Spacing = 5
      };
    }

    #endregion

    #region Methods

    #region IThemeable

    public override void UpdateTheme()
    {
      base.UpdateTheme();

      var theme = ThemeRegistry.ActiveTheme;

      if (theme.TryGetIcon("controls.success", out var okIcon, IconStyle.Default, IconSize.Compact))
      {
        _okImage = okIcon;
      }

      if (theme.TryGetIcon("controls.error", out var errorIcon, IconStyle.Default, IconSize.Compact))
      {
        _errorImage = errorIcon;
      }

      // The icon is re-applied only once loading has finished, since the item shows no image while
      // the progress bar is visible. This also fills in the image when ShowSuccess or ShowError
      // ran before any icon was cached.
      if (!_pbar.Visible)
      {
        Image = HasError ? _errorImage : _okImage;
      }
    }

    #endregion

    #region Helpers

    private void ShowSuccess(){
      _pbar.Visible = false;
      _statusMessage.Text = "Language Successfully Initialized";

      m_imageContainer.Visible = true;
      Image = _okImage;

      HasError = false;
    }

    private void ShowError(){
      _pbar.Visible = false;
      _statusMessage.Text = "Error Occured During Language Initialization";

      m_imageContainer.Visible = true;
      Image = _errorImage;

      HasError = true;
    }

    private void ShowProgress() {
      _pbar.Visible = true;
      // Progress is treated as a fraction scaled onto the 0 to 100 bar; the cast truncates, so
      // 0.426 becomes 42.
      _pbar.Value = (int)(Language.Status.Progress.Value * 100f);
      _statusMessage.Text = Language.Status.Progress.Message;

      m_imageContainer.Visible = false;
      Image = null;

      HasError = false;
    }

    #endregion

    #region Event Handlers

    private void LanguageStatusChanged(object sender, EventArgs e)
    {
      // StatusChanged may be raised off the UI thread, so every control update is marshalled
      // through Invoke.
      Application.Instance.Invoke(() =>
      {
        if (Language.Status.IsComplete)
        {
          // Once complete, the handler detaches itself so no further status events reach this
          // item.
          Language.Status.StatusChanged -= LanguageStatusChanged;

          if (Language.Status.IsReady)
          {
            ShowSuccess();
          }
          else
          {
            ShowError();
          }
        }
        else
        {
          _pbar.Value = (int)(Language.Status.Progress.Value * 100f);
          _statusMessage.Text = Language.Status.Progress.Message;
        }
      });
    }

    #endregion

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Detaches in case the item is disposed while its language is still loading and the
        // handler is still attached.
        Language.Status.StatusChanged -= LanguageStatusChanged;
      }

      base.Dispose(disposing);
    }

    #endregion
  }
}
