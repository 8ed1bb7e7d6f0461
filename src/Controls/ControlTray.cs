/*
 * Builds a status strip: a drawable background hosts a one-row table whose left and right cells
 * each show one selectable Tray from a list, with a stretching center cell between them. Showing a
 * message swaps the right cell's content to a message tray, and hiding the message restores the
 * selected right tray. The paint handler draws the background, an optional determinate progress
 * fill, the four border lines and an animated running bar. A timer repaints the running bar while
 * indeterminate progress is shown. Message colors and progress fills highlight labels on the trays
 * through ToggleLabelColors so that text stays readable over the colored areas.
 */
using Eto.Drawing;
using Eto.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using RhinoCodeEditor.Themes;
using Localization = Rhino.UI.Localization;
using static Rhino.Runtime.Code.Text.TextExtensions;
using static RhinoCodeEditor.Extensions.DrawingExtensions;

namespace RhinoCodeEditor.Controls
{
    // eto forms doesn't really have a built in panel control suited for this layout.

    /// <summary>
    /// Base class for all control trays in the editor.
    /// </summary>
    class ControlTray : BasePanel
    {
        /// <summary>
        /// Edge where the running progress bar is drawn; in OnTrayPaint any value other than Top
        /// draws it at the bottom.
        /// </summary>
        public enum TrayLocation
        {
            Top,
            Bottom,
        }

        /// <summary>
        /// Index into m_leftTrays of the tray currently shown, starting at 0; SetLeftTray changes
        /// it only when the index exists in the list.
        /// </summary>
        public int LeftTrayIndex { get; private set; }
        public int RightTrayIndex { get; private set; }
        public bool DisplayPointerCursor { get; set; } = true;
        public bool DisplayMessageColor { get; set; } = true;
        public bool DisplayMessageText { get; set; } = true;
        public Color DefaultBackgroundColor { get; set; } = Colors.Transparent;
        public Color BorderColor { get; set; } = Colors.Black;
        public Color OkMessageColor { get; set; } = Colors.Green;
        public Color ErrorMessageColor { get; set; } = Colors.Red;
        public Color WarningMessageColor { get; set; } = Colors.Orange;
        public Color InformationMessageColor { get; set; } = Colors.Blue;
        public TrayLocation ProgressBarLocation { get; set; } = TrayLocation.Bottom;
        /// <summary>
        /// Thickness of the running bar in pixels; ToggleLabelColorsOnProgress also compares it
        /// with half the control height.
        /// </summary>
        public int ProgressBarHeight { get; set; } = 2;
        /// <summary>Set how much width the progress bar will take up, in pixels.</summary>
        public float? ProgressBarWidth { get; set; }
        /// <summary>Set how much width the progress bar will take up, as a ratio, from 0.0 to 1.0.</summary>
        public float? ProgressBarWidthRatio { get; set; }
        /// <summary>
        /// Pixels the running bar advances on each repaint of the tray background.
        /// </summary>
        public int ProgressBarSpeed { get; set; } = 4;
        /// <summary>
        /// These are the first entries of m_leftTrays and m_rightTrays, created in the constructor;
        /// RemoveLeftTray and RemoveRightTray refuse index 0, so they stay in the lists.
        /// </summary>
        public Tray LeftTray { get; }
        public Tray RightTray { get; }
        /// <summary>
        /// Shown in the right cell in place of the selected right tray while a message is
        /// displayed.
        /// </summary>
        public MessageTray RightMessageTray { get; }

        /// <summary>
        /// Read from the first left tray, giving 0 while that tray does not yet exist during
        /// construction; setting applies to every left tray created so far, and CreateLeftTray
        /// copies the current value into new ones.
        /// </summary>
        public int LeftTraysSpacing
        {
            get => LeftTray?.Spacing ?? 0;
            set => m_leftTrays.ForEach(t => t.Spacing = value);
        }
        public int LeftTraysPadding
        {
            get => m_leftContainer.Padding.Left;
            // Replaces the whole padding, so the container's top, right and bottom padding become
            // 0.
            set => m_leftContainer.Padding = new Padding(value, 0, 0, 0);
        }
        public int RightTraysSpacing
        {
            get => RightTray?.Spacing ?? 0;
            set
            {
                m_rightTrays.ForEach(t => t.Spacing = value);
                // The message tray gets the same spacing so it lines up with the right trays it
                // replaces.
                RightMessageTray.Spacing = value;
            }
        }
        public int RightTraysPadding
        {
            get => m_rightContainer.Padding.Right;
            // Replaces the whole padding, so the container's left, top and bottom padding become
            // 0.
            set => m_rightContainer.Padding = new Padding(0, 0, value, 0);
        }
        /// <summary>
        /// Hides the base property so that a change also repaints the drawable, whose paint handler
        /// clears to this color.
        /// </summary>
        public new Color BackgroundColor
        {
            get => base.BackgroundColor;
            set
            {
                base.BackgroundColor = value;
                _trayBG.Invalidate();
            }
        }
        public bool IsShowingColor { get; private set; }

        /// <summary>
        /// Border thicknesses are stored as padding of the table inside the drawable, so the trays
        /// are inset by the border while OnTrayPaint reads the same values as its pen widths.
        /// </summary>
        public int TopBorderThickness
        {
            get => ((TableLayout)_trayBG.Content).Padding.Top;
            set
            {
                var p = ((TableLayout)_trayBG.Content).Padding;
                ((TableLayout)_trayBG.Content).Padding = new Padding(p.Left, value, p.Right, p.Bottom);
            }
        }
        public int BottomBorderThickness
        {
            get => ((TableLayout)_trayBG.Content).Padding.Bottom;
            set
            {
                var p = ((TableLayout)_trayBG.Content).Padding;
                ((TableLayout)_trayBG.Content).Padding = new Padding(p.Left, p.Top, p.Right, value);
            }
        }
        public int LeftBorderThickness
        {
            get => ((TableLayout)_trayBG.Content).Padding.Left;
            set
            {
                var p = ((TableLayout)_trayBG.Content).Padding;
                ((TableLayout)_trayBG.Content).Padding = new Padding(value, p.Top, p.Right, p.Bottom);
            }
        }
        public int RightBorderThickness
        {
            get => ((TableLayout)_trayBG.Content).Padding.Right;
            set
            {
                var p = ((TableLayout)_trayBG.Content).Padding;
                ((TableLayout)_trayBG.Content).Padding = new Padding(p.Left, p.Top, value, p.Bottom);
            }
        }
        /// <summary>
        /// Only one of the three cells scales its width. Setting true makes the left cell take all
        /// spare width. Setting false gives the spare width back to the center cell unless the
        /// right cell is fitting, in which case nothing changes. Setting this true also clears
        /// RightTrayFit.
        /// </summary>
        public bool LeftTrayFit
        {
            get => _leftCell.ScaleWidth;
            set
            {
                if (value)
                {
                    _leftCell.ScaleWidth = true;
                    _centerCell.ScaleWidth = false;
                    _rightCell.ScaleWidth = false;
                }
                else if (!RightTrayFit)
                {
                    _leftCell.ScaleWidth = false;
                    _centerCell.ScaleWidth = true;
                    _rightCell.ScaleWidth = false;
                }
            }
        }
        /// <summary>
        /// Mirror of LeftTrayFit for the right cell; setting it true clears LeftTrayFit.
        /// </summary>
        public bool RightTrayFit
        {
            get => _rightCell.ScaleWidth;
            set
            {
                if (value)
                {
                    _leftCell.ScaleWidth = false;
                    _centerCell.ScaleWidth = false;
                    _rightCell.ScaleWidth = true;
                }
                else if (!LeftTrayFit)
                {
                    _leftCell.ScaleWidth = false;
                    _centerCell.ScaleWidth = true;
                    _rightCell.ScaleWidth = false;
                }
            }
        }
        public bool IsShowingProgress { get; private set; }

        /// <summary>
        /// Each container holds whichever tray is selected from its list; the right one may hold
        /// RightMessageTray instead.
        /// </summary>
        protected readonly Panel m_leftContainer = new Panel();
        protected readonly Panel m_rightContainer = new Panel();
        protected readonly List<Tray> m_leftTrays = new List<Tray>();
        protected readonly List<Tray> m_rightTrays = new List<Tray>();
        /// <summary>
        /// Painted background and border surface; its content is the three-cell layout.
        /// </summary>
        private readonly Drawable _trayBG = new Drawable();
        private readonly TableCell _leftCell;
        private readonly TableCell _rightCell;
        /// <summary>
        /// The center cell scales by default, which pushes the left tray to the left edge and the
        /// right tray to the right edge.
        /// </summary>
        private readonly TableCell _centerCell = new TableCell { ScaleWidth = true };
        private Color _progressColor = Colors.Transparent;
        /// <summary>
        /// Fraction of the width filled by determinate progress; -1 means no fill is drawn.
        /// </summary>
        private float _progressValue = -1;
        private bool _isRunningBar;
        /// <summary>
        /// X position in pixels of the running bar's leading edge; it is advanced by
        /// ProgressBarSpeed in each paint and wrapped to 0 at the right edge.
        /// </summary>
        private int _runningBarOffset;
        /// <summary>
        /// The Elapsed handler only invalidates the drawable, and each resulting repaint moves the
        /// running bar.
        /// </summary>
        private readonly UITimer _runningBarTimer = new UITimer { Interval = 0 };

        /// <summary>
        /// Raised on mouse down only while the control is enabled, passing the mouse arguments
        /// through.
        /// </summary>
        public event EventHandler<MouseEventArgs> Clicked;

        public ControlTray()
        {
            _leftCell = new TableCell
            {
                ScaleWidth = false,
                Control = m_leftContainer
            };
            _rightCell = new TableCell
            {
                ScaleWidth = false,
                Control = m_rightContainer
            };
            var layout = new TableLayout
            {
                Rows =
                {
                    new TableRow
                    {
                        Cells =
                        {
                            _leftCell,
                            _centerCell,
                            _rightCell
                        },
                    }
                }
            };
            // Creating the first tray of each side before selecting index 0 lets SetLeftTray and
            // SetRightTray find it and place it into the containers.
            LeftTray = CreateLeftTray();
            RightTray = CreateRightTray();
            RightMessageTray = new MessageTray();
            SetLeftTray(LeftTrayIndex);
            SetRightTray(RightTrayIndex);
            _trayBG.Content = layout;
            _trayBG.Paint += OnTrayPaint;
            _runningBarTimer.Elapsed += (s, e) =>
            {
                _trayBG.Invalidate();
            };
            Content = _trayBG;
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            if (Enabled && DisplayPointerCursor)
            {
                Cursor = Cursors.Pointer;
            }
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            Cursor = Cursors.Arrow;
            base.OnMouseLeave(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (Enabled)
            {
                Clicked?.Invoke(this, e);
            }
            base.OnMouseDown(e);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // A resize refits the stored message to the new width, because the displayed text is a
            // shortened copy of it.
            UpdateMessageWidth();
        }

        private void OnTrayPaint(object sender, PaintEventArgs e)
        {
            var g = e.Graphics;
            var c = e.ClipRectangle;
            // Steps run as clear, fill, borders, then running bar, so each later step draws over
            // the earlier ones.
            g.Clear(BackgroundColor);
            if (_progressValue > -1)
            {
                // Determinate fill width: for a 200 px wide clip and a value of 0.25, the fill
                // covers 50 px from the left.
                var w = c.Width * _progressValue;
                var r = new RectangleF(c.X, c.Y, w, c.Height);
                g.FillRectangle(_progressColor, r);
            }
            // Each border side gets its own pen, with its padding value as the line width.
            using (Pen t = new Pen(BorderColor, TopBorderThickness), b = new Pen(BorderColor, BottomBorderThickness), l = new Pen(BorderColor, LeftBorderThickness), ri = new Pen(BorderColor, RightBorderThickness))
            {
                g.DrawLine(t, new PointF(0, 0), new PointF(c.Width, 0));
                g.DrawLine(b, new PointF(0, c.Height - BottomBorderThickness), new PointF(c.Width, c.Height - BottomBorderThickness));
                g.DrawLine(l, new PointF(0, 0), new PointF(0, c.Height - BottomBorderThickness));
                g.DrawLine(ri, new PointF(c.Width - RightBorderThickness, 0), new PointF(c.Width - RightBorderThickness, c.Height - BottomBorderThickness));
            }
            if (_isRunningBar)
            {
                // Bar length is ProgressBarWidth if set, otherwise the ratio of the width, which
                // is half the width by default.
                float l = ProgressBarWidth ?? c.Width * (ProgressBarWidthRatio ?? 0.5f);
                var w = c.Width - _runningBarOffset;
                // r is how far the bar sticks out past the right edge, and that part is drawn
                // again from x 0 so the bar wraps. With width 200, length 100 and offset 150, w is
                // 50 and r is 50, so the bar covers 150 to 200 and 0 to 50.
                var r = l - w;
                // The wrap test runs after w and r are computed from the old offset; at offset
                // 200, r is 100, and both the bar and the remainder start at 0.
                if (_runningBarOffset >= c.Width)
                {
                    _runningBarOffset = 0;
                }
                RectangleF rect;
                RectangleF remainder;
                switch (ProgressBarLocation)
                {
                    case TrayLocation.Top:
                        rect = new RectangleF(_runningBarOffset, 0, l, ProgressBarHeight);
                        remainder = new RectangleF(0, 0, r, ProgressBarHeight);
                        break;
                    case TrayLocation.Bottom:
                    default:
                        float y = c.Height - ProgressBarHeight;
                        rect = new RectangleF(_runningBarOffset, y, l, ProgressBarHeight);
                        remainder = new RectangleF(0, y, r, ProgressBarHeight);
                        break;
                }
                g.FillRectangle(_progressColor, rect);
                if (r > 0)
                {
                    g.FillRectangle(_progressColor, remainder);
                }
                // Because the offset advances during paint, the speed is a distance per repaint,
                // and the timer's invalidations set how often that happens.
                _runningBarOffset += ProgressBarSpeed;
            }
        }

        /// <summary>
        /// Appends a tray to the left list and returns it; the tray is not shown until SetLeftTray
        /// is called with its index.
        /// </summary>
        public Tray CreateLeftTray()
        {
            var tray = new Tray
            {
                Spacing = LeftTraysSpacing,
            };
            m_leftTrays.Add(tray);
            return tray;
        }

        public Tray CreateRightTray()
        {
            var tray = new Tray
            {
                Spacing = RightTraysSpacing,
            };
            m_rightTrays.Add(tray);
            return tray;
        }

        public void SetLeftTray(int index)
        {
            // ElementAtOrDefault returns null for an out-of-range index, so a bad index leaves the
            // current tray and index unchanged.
            if (m_leftTrays.ElementAtOrDefault(index) is Tray t)
            {
                m_leftContainer.Content = t;
                LeftTrayIndex = index;
            }
        }

        public void SetRightTray(int index)
        {
            if (m_rightTrays.ElementAtOrDefault(index) is Tray t)
            {
                m_rightContainer.Content = t;
                RightTrayIndex = index;
            }
        }

        public void RemoveLeftTray(int index)
        {
            // Index 0 is kept because LeftTray refers to it, and indexes past the end are ignored.
            if (index == 0 || index >= m_leftTrays.Count)
            {
                return;
            }
            m_leftTrays.RemoveAt(index);
        }

        public void RemoveRightTray(int index)
        {
            // Index 0 is kept because RightTray refers to it, and indexes past the end are
            // ignored.
            if (index == 0 || index >= m_rightTrays.Count)
            {
                return;
            }
            m_rightTrays.RemoveAt(index);
        }

        /// <summary>
        /// Places the control in the message tray next to its status label; FitTextToLabel
        /// subtracts its width from the space left for the message.
        /// </summary>
        public void AddToMessageTray(Control control)
        {
            RightMessageTray.AddToTray(control);
        }

        public void ShowMessage(string message)
        {
            // Only when DisplayMessageText is set does this swap the message tray into the right
            // cell, store the full text and fit it to the current width.
            if (DisplayMessageText)
            {
                ShowMessageTray();
                RightMessageTray.Message = message;
                UpdateMessageWidth();
            }
        }

        public void ShowMessage(string message, ControlTrayMessageKind kind)
        {
            // The color is applied independently of the text, so with DisplayMessageText off the
            // color still shows.
            ShowColor(kind);
            ShowMessage(message);
        }

        public void ShowMessage(string message, Color color)
        {
            ShowColor(color);
            ShowMessage(message);
        }

        public void ShowColor(ControlTrayMessageKind kind)
        {
            // Does nothing when DisplayMessageColor is off. A kind without a case leaves the
            // background as it was but still sets IsShowingColor and highlights the labels.
            if (!DisplayMessageColor)
            {
                return;
            }
            IsShowingColor = true;
            switch (kind)
            {
                case ControlTrayMessageKind.Ok:
                    BackgroundColor = OkMessageColor;
                    break;
                case ControlTrayMessageKind.Error:
                    BackgroundColor = ErrorMessageColor;
                    break;
                case ControlTrayMessageKind.Warning:
                    BackgroundColor = WarningMessageColor;
                    break;
                case ControlTrayMessageKind.Information:
                    BackgroundColor = InformationMessageColor;
                    break;
            }
            // Highlights the labels on every left and right tray and on the message tray, so text
            // uses the highlight color over the message background.
            ToggleLabelColors(true);
        }

        public void ShowColor(Color color)
        {
            if (!DisplayMessageColor)
            {
                return;
            }
            IsShowingColor = true;
            BackgroundColor = color;
            ToggleLabelColors(true);
        }

        public void ShowProgress(float value, string message, ControlTrayMessageKind kind)
        {
            // Maps a message kind to its color; a kind without a case shows nothing.
            switch (kind)
            {
                case ControlTrayMessageKind.Ok:
                    ShowProgress(value, message, OkMessageColor);
                    break;
                case ControlTrayMessageKind.Error:
                    ShowProgress(value, message, ErrorMessageColor);
                    break;
                case ControlTrayMessageKind.Warning:
                    ShowProgress(value, message, WarningMessageColor);
                    break;
                case ControlTrayMessageKind.Information:
                    ShowProgress(value, message, InformationMessageColor);
                    break;
            }
        }

        public void ShowProgress(float value, string message, Color color)
        {
            // Determinate progress: the fill covers value times the width, so values from 0 to 1
            // span the control. The timer is not started, so each new value needs another call to
            // repaint.
            _progressValue = value;
            IsShowingProgress = true;
            ShowMessage(message);
            _progressColor = color;
            // Runs after _progressValue is set, so the label decision uses the new fill width.
            ToggleLabelColorsOnProgress(true);
            _trayBG.Invalidate();
        }

        public void ShowProgress(ControlTrayMessageKind kind)
        {
            switch (kind)
            {
                case ControlTrayMessageKind.Ok:
                    ShowProgress(OkMessageColor);
                    break;
                case ControlTrayMessageKind.Error:
                    ShowProgress(ErrorMessageColor);
                    break;
                case ControlTrayMessageKind.Warning:
                    ShowProgress(WarningMessageColor);
                    break;
                case ControlTrayMessageKind.Information:
                    ShowProgress(InformationMessageColor);
                    break;
            }
        }

        public void ShowProgress(Color color)
        {
            // The running bar is armed and its offset reset only when no progress was showing, so
            // repeated calls just change the color and keep the animation position.
            if (!IsShowingProgress)
            {
                _isRunningBar = true;
                _runningBarOffset = 0;
                IsShowingProgress = true;
            }
            _progressColor = color;
            ToggleLabelColorsOnProgress(true);
            _trayBG.Invalidate();
            // Starting the timer makes the drawable repaint repeatedly, which moves the bar.
            _runningBarTimer.Start();
        }

        public void ClearMessage()
        {
            // Restores the selected right tray and the default background.
            HideMessageTray();
            ClearColor();
        }

        public void ClearColor()
        {
            IsShowingColor = false;
            BackgroundColor = DefaultBackgroundColor;
            ToggleLabelColors(false);
        }

        public void ClearProgress()
        {
            // Resets both kinds of progress, stops the animation and restores the right tray.
            _isRunningBar = false;
            _runningBarOffset = 0;
            IsShowingProgress = false;
            _progressColor = Colors.Transparent;
            // Called before _progressValue is reset, so the fill width computed here matches the
            // one used when the labels were highlighted.
            ToggleLabelColorsOnProgress(false);
            _progressValue = -1;
            HideMessageTray();
            _runningBarTimer.Stop();
            _trayBG.Invalidate();
        }

        public override void UpdateTheme()
        {
            // Applies the active theme's field and border colors, replacing any message color
            // shown, and then themes every tray and the message tray.
            var theme = ThemeRegistry.ActiveTheme;
            DefaultBackgroundColor = theme.FieldColor;
            BackgroundColor = theme.FieldColor;
            BorderColor = theme.BorderColor;
            m_leftTrays.ForEach(t => t.UpdateTheme());
            m_rightTrays.ForEach(t => t.UpdateTheme());
            RightMessageTray.UpdateTheme();
        }

        private void ShowMessageTray()
        {
            // Assigns the message tray only when it is not already the right container's content.
            if (m_rightContainer.Content != RightMessageTray)
            {
                m_rightContainer.Content = RightMessageTray;
            }
        }

        private void HideMessageTray()
        {
            // Shows the right tray at RightTrayIndex again.
            SetRightTray(RightTrayIndex);
        }

        private void UpdateMessageWidth()
        {
            // Space for the message is the control width minus twice the layout spacing; with a
            // width of 300 and a spacing of 4, the message gets 292 px, less the other items in
            // the message tray.
            int m = Theme.LayoutSpacing * 2;
            var w = Size.Width - m; // the magic value here is the margin of the right tray container
            // Refits from Message, the stored full text, so shrinking and then growing the control
            // brings the longer text back.
            RightMessageTray.Text = RightMessageTray.FitMessage(w, RightMessageTray.Message);
        }

        private void ToggleLabelColorsOnProgress(bool state)
        {
            // Skipped before layout gives the control a size, and while a message color is
            // showing, since ShowColor has then already highlighted the labels.
            if (Size != Size.Empty && !IsShowingColor)
            {
                int halfHeight = Size.Height / 2;
                // A running bar thinner than half the height does not reach the label text, so
                // label colors stay as they are.
                if (_isRunningBar && ProgressBarHeight < halfHeight)
                {
                    return;
                }
                // Left tray labels always follow state; right tray and message labels do only when
                // the fill reaches the message tray's left edge. With a width of 400, a 100 px
                // message tray and a value of 0.8, the fill is 320, which is at least 300, so they
                // toggle too. For a running bar _progressValue is -1, so w is negative and only
                // the left labels toggle.
                var w = Size.Width * _progressValue;
                var reachesMessageTray = w >= Size.Width - RightMessageTray.Width;
                ToggleLabelColors(state, true, reachesMessageTray);
            }
        }

        /// <summary>
        /// Sets Highlighted on every TrayLabel of the chosen sides, and the right side includes the
        /// message tray.
        /// </summary>
        private void ToggleLabelColors(bool state, bool leftTrays = true, bool rightTrays = true)
        {
            if (leftTrays)
            {
                m_leftTrays.ForEach(t =>
                {
                    t.ToggleLabelColors(state);
                });
            }
            if (rightTrays)
            {
                m_rightTrays.ForEach(t =>
                {
                    t.ToggleLabelColors(state);
                });
                RightMessageTray.ToggleLabelColors(state);
            }
        }

        /// <summary>
        /// A tray is a horizontal row of controls.
        /// </summary>
        public class Tray : BasePanel
        {
            /// <summary>
            /// Sets the table's horizontal and vertical spacing to the same value; the getter reads
            /// the horizontal one.
            /// </summary>
            public int Spacing
            {
                get => m_trayContainer.Spacing.Width;
                set => m_trayContainer.Spacing = new Size(value, value);
            }
            /// <summary>
            /// Controls of the row's cells in order; theming, highlighting and width measurements
            /// all walk over these.
            /// </summary>
            public IEnumerable<Control> Items => m_tray.Cells.Select(i => i.Control);
            // dummy and container panels so vertical layout works with controls, even if they're set to scale within the tray container.
            protected readonly TableLayout m_trayContainer = new TableLayout { Padding = Padding.Empty, Spacing = Size.Empty };
            /// <summary>
            /// The single row that holds every item; all add and insert methods edit its cells.
            /// </summary>
            protected readonly TableRow m_tray = new TableRow();

            public Tray()
            {
                m_trayContainer.Rows.Add(m_tray);
                Content = m_trayContainer;
            }

            /// <summary>
            /// Fits the given <paramref name="text"/> to the given <paramref name="label"/>, within a <paramref name="width"/>.
            /// </summary>
            /// <remarks>Use this to fit a label to what space is available within this tray.</remarks>
            public string FitTextToLabel(int width, string text, Label label)
            {
                // Null, empty or whitespace-only text yields an empty string.
                if (string.IsNullOrWhiteSpace(text))
                {
                    return string.Empty;
                }
                // this will fit one line.
                text = text.FirstLine();
                // but there might be other items within this tray taking up some space, so we need to
                // account for that when fitting a text within a label.
                int w = width;
                // Each other item costs its width plus one spacing; with a width of 300 and one 40
                // px button at a spacing of 4, the label gets 256 px.
                foreach (Control c in Items)
                {
                    if (c != label)
                    {
                        w -= (c.Width + Spacing);
                    }
                }
                return text.FitText(label.Font, w);
            }

            /// <summary>
            /// Adds a <paramref name="control"/> to this tray.
            /// </summary>
            public virtual void AddToTray(Control control, bool fit = false)
            {
                // fit makes the cell scale, giving the control the row's spare width.
                m_tray.Cells.Add(new TableCell(control) { ScaleWidth = fit });
            }

            public virtual void InsertToTray(int index, Control control, bool fit = false)
            {
                // The index counts cell positions, including separators and spacers.
                m_tray.Cells.Insert(index, new TableCell(control) { ScaleWidth = fit });
            }

            /// <summary>
            /// Adds a <see cref="Separator"/> to this tray.
            /// </summary>
            public virtual Separator AddSeparatorToTray(bool compact = true)
            {
                var separator = new Separator(compact);
                m_tray.Cells.Add(separator);
                return separator;
            }

            public virtual Separator InsertSeparatorToTray(int index, bool compact = true)
            {
                var separator = new Separator(compact);
                m_tray.Cells.Insert(index, separator);
                return separator;
            }

            /// <summary>
            /// Adds a <see cref="Panel"/> with a set <paramref name="width"/> to this tray.
            /// </summary>
            public void AddSpacerToTray(int width)
            {
                // A fixed-width empty panel that only takes up space.
                m_tray.Cells.Add(new Panel { Width = width });
            }

            /// <summary>
            /// Gets the available width of this tray, after all of its controls are measured with their minimum widths.
            /// </summary>
            public int GetItemsWidth()
            {
                // Sums width plus spacing for every item, so a trailing spacing is included: items
                // of 30 and 50 px at a spacing of 4 give 88.
                int w = 0;
                foreach (Control c in Items)
                {
                    w += (c.Width + Spacing);
                }
                return w;
            }

            /// <summary>
            /// Removes all items from this tray.
            /// </summary>
            public void ClearTray()
            {
                m_tray.Cells.Clear();
            }

            public override void UpdateTheme()
            {
                base.UpdateTheme();
                // Only items implementing IThemeable are updated, and the others keep their look.
                foreach (var t in Items.OfType<IThemeable>())
                {
                    t.UpdateTheme();
                }
            }

            public virtual void ToggleLabelColors(bool state)
            {
                // Flips every TrayLabel in this tray; the method is virtual so that derived trays
                // can change it.
                foreach (var t in Items.OfType<TrayLabel>())
                {
                    t.Highlighted = state;
                }
            }
        }

        /// <summary>
        /// A label that is suited to be used on <see cref="Tray"/>s.
        /// </summary>
        public class TrayLabel : BaseLabel
        {
            /// <summary>
            /// Backs Highlighted, from which TextColor is derived.
            /// </summary>
            bool _highlighted;

            public Color DefaultColor { get; set; } = Colors.Black;
            public Color HighlightedColor { get; set; } = Colors.White;
            /// <summary>
            /// Switching the highlight swaps TextColor between the two colors; changing either
            /// color later has no effect until Highlighted is set again.
            /// </summary>
            public bool Highlighted
            {
                get => _highlighted;
                set
                {
                    _highlighted = value;
                    TextColor = _highlighted ? HighlightedColor : DefaultColor;
                }
            }

            public TrayLabel()
            {
                Text = string.Empty;
                VerticalAlignment = VerticalAlignment.Center;
            }

            /// <summary>
            /// Resets TextColor to the default color without changing _highlighted, so a
            /// highlighted label shows the default color until Highlighted is set again.
            /// </summary>
            public override void UpdateTheme()
            {
                base.UpdateTheme();
                var theme = ThemeRegistry.ActiveTheme;
                HighlightedColor = theme.MessageTextColor;
                DefaultColor = theme.TrayTextColor;
                TextColor = DefaultColor;
            }
        }

        public sealed class MessageTray : Tray
        {
            /// <summary>
            /// Full message text; Text holds the shortened copy that the label actually shows.
            /// </summary>
            public string Message { get; set; }
            public string Text
            {
                get => _statusMessage.Text;
                set => _statusMessage.Text = value;
            }

            readonly TrayMessageLabel _statusMessage = new TrayMessageLabel();

            public MessageTray()
            {
                AddToTray(_statusMessage);
            }

            public override void ToggleLabelColors(bool state)
            {
                foreach (var t in Items.OfType<TrayLabel>())
                {
                    t.Highlighted = state;
                }
            }

            /// <summary>
            /// Fits the text against the status label, so any other items added to this tray shrink
            /// the result.
            /// </summary>
            public string FitMessage(int width, string text)
            {
                return FitTextToLabel(width, text, _statusMessage);
            }
        }

        /// <summary>
        /// A label that counts and displays things.
        /// </summary>
        /// <remarks>
        /// Prefixes are generated by singular or plural terms depending on the count.
        /// </remarks>
        public sealed class TrayCountingLabel : TrayLabel
        {
            /// <summary>
            /// Singular and plural names inserted into the count text.
            /// </summary>
            public string ThingName { get; }
            public string ThingsName { get; }
            /// <summary>
            /// Optional composite format with {0} for the count text; when it is null or
            /// whitespace, the count text is shown alone.
            /// </summary>
            public string CountFormat { get; set; }

            public TrayCountingLabel(string thingName, string thingsName, string format = null)
            {
                ThingName = thingName;
                ThingsName = thingsName;
                CountFormat = format;
                // Starts with the zero-count text.
                SetCount(0);
            }

            /// <summary>
            /// Chooses the text by count: 0 gives the localized no-things text with the plural
            /// name, 1 gives the localized single text with the singular name, and any other value,
            /// negative ones included, gives the number and the plural name, such as 3 and files
            /// giving 3 files.
            /// </summary>
            public void SetCount(int count)
            {
                string s;
                if (count == 0)
                {
                    s = string.Format(Localization.LocalizeString("No {0}", 356), ThingsName);
                }
                else if (count == 1)
                {
                    s = string.Format(Localization.LocalizeString("1 {0}", 357), ThingName);
                }
                else
                {
                    s = $"{count} {ThingsName}";
                }
                if (string.IsNullOrWhiteSpace(CountFormat))
                {
                    Text = s;
                }
                else
                {
                    Text = string.Format(CountFormat, s);
                }
            }

            /// <summary>
            /// A total of 0 or more adds the total to the text, while the default of -1 leaves it
            /// out; both variants are localized and wrapped by CountFormat as in SetCount.
            /// </summary>
            public void SelectCount(int count, int total = -1)
            {
                string s;
                if (total >= 0)
                {
                    s = string.Format(Localization.LocalizeString("{0} {1} of {2}", 358), ThingsName, count, total);
                }
                else
                {
                    s = string.Format(Localization.LocalizeString("{0} {1}", 359), ThingsName, count);
                }
                if (string.IsNullOrWhiteSpace(CountFormat))
                {
                    Text = s;
                }
                else
                {
                    Text = string.Format(CountFormat, s);
                }
            }

            public void SetAll()
            {
                // CountFormat is not applied here.
                Text = string.Format(Localization.LocalizeString("All {0}", 360), ThingsName);
            }

            public void Clear()
            {
                Text = string.Empty;
            }
        }

        /// <summary>
        /// A label that displays context information.
        /// </summary>
        public class TrayContextLabel : TrayLabel
        {
            /// <summary>
            /// Shows the context's name; the methods are virtual so subclasses can change these
            /// texts.
            /// </summary>
            public virtual void SelectContext(Rhino.Runtime.Code.Execution.ContextIdentity contextId)
            {
                Text = contextId.Name;
            }

            public virtual void SetAll()
            {
                Text = Localization.LocalizeString("All Runs", 361);
            }

            public virtual void SetNone()
            {
                Text = Localization.LocalizeString("No Runs", 362);
            }

            public virtual void SetClear()
            {
                Text = string.Empty;
            }
        }

        /// <summary>
        /// Right-aligned label that MessageTray uses for the status text.
        /// </summary>
        protected sealed class TrayMessageLabel : TrayLabel
        {
            public TrayMessageLabel()
            {
                TextAlignment = TextAlignment.Right;
            }

            public override void UpdateTheme()
            {
                base.UpdateTheme();
                // After the base resets the text to the default color, it is set to the highlight
                // color, so message text keeps that color after a theme change.
                TextColor = HighlightedColor;
            }
        }
    }
}
