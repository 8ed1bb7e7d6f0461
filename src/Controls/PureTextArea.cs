/*
 * A text area that accepts Enter and Tab and has no spell check or text replacements. Its native
 * WPF text box has no border and a transparent background.
 */
using Eto.Forms;

using System.Windows.Controls;
using System.Windows.Media;

using TextBox = System.Windows.Controls.TextBox;

namespace RhinoCodeEditor.Controls;

public class PureTextArea : BaseTextArea
{
  #region Constructors

  public PureTextArea()
  {
    AcceptsReturn = true;
    AcceptsTab = true;
    SpellCheck = false;
    TextReplacements = TextReplacements.None;

    var textBox = (TextBox)this.ToNative();
    textBox.BorderBrush = null;
    textBox.BorderThickness = new(0);
    textBox.Background = Brushes.Transparent;
  }

  #endregion
}
