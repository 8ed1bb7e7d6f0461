/*
 * Abstract base window whose constructor applies the owner, the style provider and the Rhino look.
 * UpdateTheme is an empty hook for subclasses, and SetClientSize caps requested sizes to the
 * screen's working area. Disposal clears the native WPF resource dictionaries before base
 * disposal.
 */
using System;
using System.Linq;
using Eto.Forms;
using Eto.Drawing;
using RhinoCodeEditor.Themes;

using Rhino.UI;

namespace RhinoCodeEditor.Forms
{
    public abstract class BaseForm : Form, IThemeable
    {
        public BaseForm(Window owner)
        {
            Owner = owner;
            StyleProvider = Styles;
            this.UseRhinoStyle();
        }

        bool _compactTitleBar = false;
        public bool CompactTitleBar
        {
            set
            {
                _compactTitleBar = value;
            }
            get { return _compactTitleBar; }
        }

        bool _transparentTitleBar = false;
        public bool TransparentTitleBar
        {
            set
            {
                _transparentTitleBar = value;
            }
            get { return _transparentTitleBar; }
        }

        public virtual void UpdateTheme()
        { }

        public void SetClientSize(Size size)
        {
            // Workaround for https://github.com/picoe/Eto/issues/2831

            var maxWidth = Convert.ToInt16(Screen.WorkingArea.Width);
            var maxHeight = Convert.ToInt16(Screen.WorkingArea.Height);

            // Each dimension is capped on its own, so asking for 2000x900 on a 1920x1040 working
            // area gives 1920x900.
            ClientSize = new Size
            (
                Math.Min(size.Width, maxWidth),
                Math.Min(size.Height, maxHeight)
            );
        }

        public void SetClientSize(Size size, Size minSize)
        {
            SetClientSize(size);
            // The minimum size is set after sizing and is not capped, so it may exceed the working
            // area.
            MinimumSize = minSize;
        }

        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                // The null-conditional skips clearing when no native WPF window is returned.
                WpfHelpers.ToNative(this)?.Resources.MergedDictionaries.Clear();
            }

            base.Dispose(disposing);
        }
    }
}
