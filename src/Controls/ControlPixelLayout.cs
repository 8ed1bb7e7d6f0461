/*
 * Places a Drawable canvas at the origin and optionally a client control at a given offset, and
 * keeps both sized to the layout. Each paint clears the canvas to BackgroundColor and then calls
 * the subclass's OnPaint with the clip rectangle.
 */
using Eto.Drawing;
using Eto.Forms;

namespace RhinoCodeEditor.Controls
{
  internal abstract class ControlPixelLayout : BasePixelLayout
  {
    protected abstract void OnPaint(Graphics graphics, RectangleF bounds);

    public Drawable Canvas { get; }

    public Control Control { get; }

    public ControlPixelLayout()
    {
      Canvas = new Drawable();
      Canvas.Paint += OnPainted;

      Add(Canvas, new Point(0, 0));
    }

    public ControlPixelLayout(Control client, Point location)
      : this()
    {
      Control = client;
      Add(client, location);
    }

    protected override void OnSizeChanged(System.EventArgs e)
    {
      // The client fills the space to the right of and below its location. For example, a 400x300
      // layout with the client at (20,10) gives a client of 380x290.
      Canvas.Size = Size;

      if (Control is Control client)
      {
        client.Size = new Size(
          Size.Width - client.Location.X,
          Size.Height - client.Location.Y);
      }
    }

    private void OnPainted(object sender, PaintEventArgs e)
    {
      var g = e.Graphics;
      g.Clear(BackgroundColor);

      OnPaint(g, e.ClipRectangle);
    }
  }
}
