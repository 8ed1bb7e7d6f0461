/*
 * Collects read-only output text appended through Write, WriteLine and WriteError, raising
 * ErrorTextAdded after error text and TextCleared after clearing. Zoom is the current font size
 * divided by the base size fixed in the constructor. Ctrl+wheel and Ctrl+= or Ctrl+- nudge the
 * size by a step derived from that base, and every size change goes through the bounds check in
 * ZoomFont.
 */
using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.Extensions;
using RhinoCodeEditor.Themes;

using Rhino.Runtime.Code;

using System;

namespace RhinoCodeEditor.Controls
{
    internal class Terminal : PureTextArea, ITerminal, IThemeable
    {
        protected float m_fontSize;

        public event EventHandler<MouseEventArgs> ContextMenu;
        public event TerminalEventHandler ErrorTextAdded;
        public event TerminalEventHandler TextCleared;

        public bool HasText => !string.IsNullOrWhiteSpace(Text);

        public float Zoom
        {
            // With a base of 9 and a font size of 13.5 this reads 1.5, and setting 2 requests a
            // size of 18.
            get => Font.Size / m_fontSize;
            set => ZoomFont(m_fontSize * value);
        }

        public Terminal(float fontSize = 0)
        {
            // Zero or a negative value means no explicit size was given, so the default is 12 on
            // Mac and 9 elsewhere.
            m_fontSize = fontSize > 0 ? fontSize : RhinoCode.TargetOS == TargetOS.Mac ? 12 : 9;
            ReadOnly = true;
            Font = new Font("Courier New", m_fontSize);
        }

        public void Write(string text)
        {
            if (string.IsNullOrEmpty(text))
                return;
            Text += text;
        }

        public void WriteLine(string text)
        {
            Text += text + Environment.NewLine;
        }

        public void WriteError(string text)
        {
            Text += text + Environment.NewLine;
            ErrorTextAdded?.Invoke(this);
        }

        public void CopyText()
        {
            // An empty or whitespace-only selection copies the whole output instead.
            if (string.IsNullOrWhiteSpace(SelectedText))

                Clipboard.Instance.Text = Text;
            else
                Clipboard.Instance.Text = SelectedText;
        }

        public void ClearText()
        {
            Text = string.Empty;
            TextCleared?.Invoke(this);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Buttons == MouseButtons.Alternate)
            {
                // A right-click is marked handled before the base runs, and then ContextMenu is
                // raised with the same arguments.
                e.Handled = true;
                base.OnMouseDown(e);
                ContextMenu?.Invoke(this, e);
                return;
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);

            if (!Keyboard.Modifiers.HasFlag(Keys.Control))
                return;
            if (e.Delta.Height != 0)
                ZoomStep(e.Delta.Height > 0);
        }

        /// <inheritdoc />
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);

            if (!e.Modifiers.HasFlag(Keys.Control))
                return;

            var plus = e.Key == Keys.Equal;
            var minus = e.Key == Keys.Minus;

            if (!plus && !minus)
                return;

            ZoomStep(plus);
        }

        void ZoomStep(bool up)
        {
            // The step is base/(base+1), which is 0.9 points for a base of 9, so the size changes
            // linearly by just under a point each time.
            float step = m_fontSize / (m_fontSize + 1);
            float zoom = up ? step : -step;
            ZoomFont(Font.Size + zoom);
        }

        void ZoomFont(float size)
        {
            // Out-of-range sizes are dropped, not clamped, so a step that would reach 4 or 72
            // leaves the font unchanged.
            if (size <= 4 || size >= 72)
                return;
            Font = Font.WithSize(size);
        }

        Font ITerminal.Font
        {
            get => Font;
            set => Font = value;
        }
    }
}
