using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Controls {
  /// <summary>
  /// Placeholder layout that overrides its client contents.
  /// Useful for sketching out a workspace layout that is currently either incomplete or has not yet been prioritized by the team.
  /// </summary>
  internal class PlaceHolder : ControlPixelLayout
  {
    #region Properties

    /// <summary>
    /// Gets or sets a value indicating whether the current size in pixels should be displayed.
    /// </summary>
    public bool DisplaySize { get; set; }
    public string Title{ get; set; } = string.Empty;
    public Color TextColor { get; set; } = SystemColors.ControlText;
    public Color StrokeColor { get; set; } = SystemColors.HighlightText;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="PlaceHolder"/> class.
    /// </summary>
    public PlaceHolder() { }

    /// <summary>
    /// Initializes a new instance of the <see cref="PlaceHolder"/> class.
    /// </summary>
    public PlaceHolder(Control client) : base(client, new Point(50, 0)) { }

    #endregion

    #region Methods

    /// <summary>
    /// Updates style to match configured theme.
    /// </summary>
    public override void UpdateTheme()
    {
      base.UpdateTheme();

      var theme = ThemeRegistry.ActiveTheme;
      TextColor = theme.ActiveTextColor;
      StrokeColor = theme.BorderColor;
    }

    /// <summary>
    /// Draws the placeholder to the specified <paramref name="g"/>.
    /// </summary>
    protected override void OnPaint(Graphics g, RectangleF rect)
    {
      // Draws both diagonals of the area as a cross.
      g.DrawLine(StrokeColor, rect.TopLeft, rect.BottomRight);
      g.DrawLine(StrokeColor, rect.TopRight, rect.BottomLeft);
      
      if (DisplaySize)
      {
        // Text is drawn at (10, 10), for example "640 x 480 - Output".
        g.DrawText(SystemFonts.Default() , TextColor, new PointF(10, 10), $"{Size.Width} x {Size.Height} - {Title}");
      }
    }

    #endregion
  }
}
