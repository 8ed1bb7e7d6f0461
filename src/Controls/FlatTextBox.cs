/*
 * A TextBox whose Padding is forwarded to the native WPF text box as a Thickness, and whose Size
 * setter writes through only when the new size differs, so assigning an equal size does nothing.
 */
using Eto.Forms;
using Eto.Drawing;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Controls
{
  internal class FlatTextBox : TextBox, IThemeable
  {
    private Padding _padding;
    public Padding Padding
    {
      get { return _padding; }
      set
      {
        _padding = value;
        var tbox = Eto.Forms.WpfHelpers.ToNative(this) as System.Windows.Controls.TextBox;
        tbox.Padding = new System.Windows.Thickness(value.Left, value.Top, value.Right, value.Bottom);
      }
    }

    public override Size Size
    {
      get { return base.Size; }
      set
      {
        if (value != base.Size)
        {
          base.Size = value;
        }
      }
    }

    public virtual void UpdateTheme()
    {
      
    }
  }
}
