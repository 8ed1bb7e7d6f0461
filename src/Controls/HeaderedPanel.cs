using System;

using Eto.Forms;
using Eto.Drawing;
using RhinoCodeEditor.Themes;
using Rhino.UI;
using Rhino.UI.Drawing;
using static RhinoCodeEditor.Themes.Theme;

namespace RhinoCodeEditor.Controls {
  /// <summary>
  /// Panel with a header tray that fits the name of the panel and can be clicked.
  /// </summary>
  internal abstract class HeaderedPanel : BasePanel
  {
    #region Members

    /// <summary>
    /// The panel header tray.
    /// </summary>
    protected readonly ControlTray m_header;

    /// <summary>
    /// The panel header tray label with the name.
    /// </summary>
    protected readonly ControlTray.TrayLabel m_headerLabel;

    /// <summary>
    /// The panel container.
    /// </summary>
    protected readonly Panel m_container;

    private string _headerText;

    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the panel title.
    /// </summary>
    public string Title
    {
      get => _headerText;
      set
      {
        _headerText = value ?? string.Empty;
        // Shows the fitted text while Title keeps the full string, so later refits start from the
        // whole name.
        m_headerLabel.Text = RefitHeaderText(_headerText);
      }
    }

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="HeaderedPanel"/> class.
    /// </summary>
    public HeaderedPanel()
    {
      // The header is a clickable tray; clicks go to OnHeaderClicked, which subclasses override.
      m_header = new ControlTray
      {
        TopBorderThickness = 1,
        DisplayPointerCursor = false,
        LeftTraysSpacing = Theme.LayoutSpacing,
        LeftTraysPadding = Theme.LayoutPadding,
        RightTraysSpacing = Theme.LayoutSpacing,
        RightTraysPadding = Theme.LayoutPadding,
      };

      m_headerLabel = new ControlTray.TrayLabel()
      {
        Text = string.Empty,
        TextAlignment = TextAlignment.Left,
        VerticalAlignment = VerticalAlignment.Center,
      };

      m_container = new Panel();

      _headerText = string.Empty;

      m_header.LeftTray.AddToTray(m_headerLabel, false);
      m_header.Clicked += OnHeaderClicked;

      Content = new TableLayout
      {
        Rows =
        {
          m_header,
          new TableRow
          {
            Cells = { m_container },
            ScaleHeight = true,
          },
        },
      };

      // Transparent so the parent background shows around the header and the container.
      BackgroundColor = Colors.Transparent;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Updates the user interface according to the current theme.
    /// </summary>
    public override void UpdateTheme()
    {
      // The tray updates its own theme first, then the colours set below replace whatever it
      // picked.
      m_header.UpdateTheme();

      var theme = ThemeRegistry.ActiveTheme;

      m_header.BackgroundColor = theme.FieldColor;
      m_header.BorderColor = theme.BorderColor;
      m_header.OkMessageColor = theme.MessageOkColor;
      m_header.ErrorMessageColor = theme.MessageErrorColor;
      m_header.WarningMessageColor = theme.MessageWarningColor;
      m_header.InformationMessageColor = theme.MessageInfoColor;

      m_headerLabel.TextColor = theme.TrayTextColor;
    }

    /// <summary>
    /// Called when <see cref="m_header"/> is clicked.
    /// </summary>
    protected virtual void OnHeaderClicked(object sender, MouseEventArgs e) { }

    /// <summary>
    /// Refits header label text when size changes.
    /// </summary>
    protected override void OnSizeChanged(EventArgs e)
    {
      base.OnSizeChanged(e);

      // The available width changed, so the label text is fitted again from the full title.
      m_headerLabel.Text = RefitHeaderText(_headerText);
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Shortens the title to the width left after both paddings and the right tray items. Example:
    /// 300 wide, padding 8 each side, right items 60, leaves 224. With no width yet, or nothing
    /// left, the full text is returned.
    /// </summary>
    private string RefitHeaderText(string text)
    {
      if (Size.Width <= 0) return text;

      var labelWidth = Size.Width;
      labelWidth -= m_header.RightTraysPadding;
      labelWidth -= m_header.LeftTraysPadding;
      labelWidth -= m_header.RightTray.GetItemsWidth();

      return labelWidth > 0
        ? m_header.LeftTray.FitTextToLabel(labelWidth, text, m_headerLabel)
        : text;
    }

    #endregion
  }
}
