/*
 * Base for clickable rows in a list: each item holds a title and an optional image, highlights
 * itself while the mouse is over it, and raises Selected when pressed. Title, Image, ToolTip,
 * Enabled and Focused raise PropertyChanged on every set, with the property's name supplied by
 * CallerMemberName. Subclasses can clear Selectable to turn off hover highlighting, the pointer
 * cursor and selection.
 */
namespace RhinoCodeEditor.Controls
{
    using Eto.Drawing;
    using Eto.Forms;
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.CompilerServices;

    internal abstract class ControlListItem : BasePanel, INotifyPropertyChanged
    {
        protected String m_title;
        protected Image m_image;
        protected Panel m_imageContainer = new ();

        public event ControlListItemSelected Selected;

        public Boolean Selectable { get; protected set ; } = true;
        public String Title 
        { 
            get => m_title; 
            set
            {
                m_title = value;
                OnPropertyChanged();
            }
        }

        public override string ToolTip
        {
            get => base.ToolTip;
            set
            {
                base.ToolTip = value;
                OnPropertyChanged();
            }
        }

        public override bool Enabled
        {
            get => base.Enabled;
            set
            {
                base.Enabled = value;
                OnPropertyChanged();
            }
        }

        public Image Image 
        {
            get => m_image; 
            set
            {
                m_image = value;
                // A null image leaves the container's previous content and size as they are; only
                // the stored field changes.
                if (m_image is not null)
                {
                    m_imageContainer.Content = m_image;
                    m_imageContainer.Width = m_image.Width;
                    m_imageContainer.Height = m_image.Height;
                }
                OnPropertyChanged();
            }
        }

        public Boolean Focused
        {
            // Focus is not stored separately: it is read back from the background, so it is true
            // only while the background equals the half-transparent highlight.
            get => BackgroundColor == _selectedBackground;
            set
            {
                BackgroundColor = value ? _selectedBackground : Colors.Transparent;
                OnPropertyChanged();
            }
        }

        public ControlListItem() : base()
        {
            // Selectable still holds its initializer value true here, because derived constructor
            // bodies run after this one, so the highlight color is always computed.
            if (Selectable)
            {
                var background = new Color(SystemColors.Highlight);
                // Halving the alpha gives the system highlight color at half its opacity.
                background.A *= 0.5f;
                _selectedBackground = background;
            }
        }


        public virtual Boolean Passes(String filter)
        {
            // Only the title is lowercased, so the filter must already be lowercase to match; a
            // null title never passes.
            return Title?.ToLower ( ).Contains(filter) == true;
        }


        protected virtual void OnSelected()
        {
            Selected?.Invoke(this);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (Selectable)
            {
                OnSelected();
            }

            base.OnMouseDown(e);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            if (Selectable)
            {
                Focused = true;
                Cursor = Cursors.Pointer;
            }

            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            if (Selectable)
            {
                Focused = false;
                Cursor = Cursors.Default;
            }

            base.OnMouseLeave(e);
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] String memberName = null)
        {
            PropertyChanged?.Invoke(this, new(memberName));
        }

        #endregion
        
        Color _selectedBackground;
    }
}
