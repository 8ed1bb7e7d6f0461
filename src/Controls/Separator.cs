/*
 * Draws a one-pixel vertical line in the theme's border color. The line is centered in a narrow,
 * disabled control whose width and line length depend on the compact setting.
 */
using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Controls;

public sealed class Separator : BaseDrawable
{
  private const int _thickness = 1;

  private int _separatorOffset;
  private Color _separatorColor = Colors.Black;
  private Size _separatorSize = Size.Empty;
  private bool _compact;

  public bool Compact
  {
    get => _compact;
    set
    {
      _compact = value;
      // Theme values are recomputed before the repaint, because the width, offset and line length
      // all depend on compactness.
      UpdateTheme();
      Invalidate();
    }
  }

  public Separator(bool compact = false)
  {
    _compact = compact;

    Enabled = false;
  }

  public override void UpdateTheme()
  {
    var theme = ThemeRegistry.ActiveTheme;
    _separatorColor = theme.BorderColor;
    _separatorSize = theme.GetIconSize(_compact ? IconSize.Compact : IconSize.Default);
    _separatorOffset = _compact ? 2 : 4;

    Width = _compact ? 5 : 10;
  }

  protected override void OnPaint(PaintEventArgs e)
  {
    base.OnPaint(e);

    var x = Width / 2f;
    // For example, a default icon height of 24 gives 24 - 2*4 = 16 pixels of line, centered in the
    // control's own height.
    var height = _separatorSize.Height - 2 * _separatorOffset;
    var y = (Height - height) / 2f;

    using var pen = new Pen(_separatorColor, _thickness);
    e.Graphics.DrawLine(pen, x, y, x, y + height);
  }
}
