/*
 * Draws a flat tray button whose active state is shown as a filled line along its top or bottom
 * edge. The marker settings and Active repaint when changed, and the marker is painted only while
 * the button is both active and enabled.
 */
using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Controls
{
    /// <summary>
    /// A button that can be drawn on <see cref="ControlTray"/>s.
    /// </summary>
    /// <remarks>To create icon button that uses a line as a selection marker, set <see cref="MarkerAlignment"/> to either <see cref="VerticalAlignment.Bottom"/> or <see cref="VerticalAlignment.Top"/></remarks>
    class ControlTrayButton : BaseDrawable, IThemeable
    {
        protected bool m_active;
        protected VerticalAlignment m_markerAlignment = VerticalAlignment.Bottom;
        protected Color m_markerColor = Colors.Black;
        protected int m_markerThickness = 1;

        public VerticalAlignment MarkerAlignment
        {
            get => m_markerAlignment;
            set
            {
                m_markerAlignment = value;
                Invalidate();
            }
        }
        public int MarkerThickness
        {
            get => m_markerThickness;
            set
            {
                m_markerThickness = value;
                Invalidate();
            }
        }
        public Color MarkerColor
        {
            get => m_markerColor;
            set
            {
                m_markerColor = value;
                Invalidate();
            }
        }
        public bool Active
        {
            get => m_active;
            set
            {
                m_active = value;
                Invalidate();
            }
        }

        public ControlTrayButton()
        {
            BackgroundColor = Colors.Transparent;
        }

        public override void UpdateTheme()
        {
            base.UpdateTheme();
            // The field is set directly, so no repaint is requested here.
            m_markerColor = ThemeRegistry.ActiveTheme.TrayTextColor;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Any alignment other than Top puts the marker at the bottom edge, at the height minus
            // the thickness.
            float y = MarkerAlignment == VerticalAlignment.Top ? 0 : e.ClipRectangle.Height - MarkerThickness;
            if (m_active && Enabled)
            {
                e.Graphics.FillRectangle(m_markerColor, 0, y, e.ClipRectangle.Width, MarkerThickness);
            }
        }
    }
}
