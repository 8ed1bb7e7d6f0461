/*
 * Wraps a TextBox in a table layout and forwards text, placeholder and color properties to it, so
 * the layout behaves as one text field. BackgroundColor paints both the layout and the inner box,
 * and focus requests and HasFocus go to the inner box.
 */
using System;

using Eto.Forms;
using Eto.Drawing;

namespace RhinoCodeEditor.Controls
{
  internal class FlatTextBox_Padded : BaseTableLayout
  {
    private readonly TextBox _tbox;

    public string Text
    {
      get { return _tbox.Text; }
      set { _tbox.Text = value; }
    }
    public string PlaceholderText
    {
      get { return _tbox.PlaceholderText; }
      set { _tbox.PlaceholderText = value; }
    }

    public Color TextColor
    {
      get { return _tbox.TextColor; }
      set { _tbox.TextColor = value; }
    }

    public Color BackgroundColor
    {
      get { return base.BackgroundColor; }
      set 
      { 
        base.BackgroundColor = value;
        _tbox.BackgroundColor = value;
      }
    }

    #region Control overrides

    public override bool HasFocus => _tbox.HasFocus;

    public override void Focus()
    {
      base.Focus();
      _tbox.Focus();
    }

    #endregion

    #region Events

    public event EventHandler TextChanged;

    #endregion

    #region Event triggers

    protected virtual void OnTextChanged(EventArgs e) => TextChanged?.Invoke(this, e);

    #endregion

    #region Event handlers

    /// <summary>
    /// Re-raises the inner box's change through OnTextChanged, so TextChanged subscribers see this
    /// control as the sender.
    /// </summary>
    private void TextBoxTextChanged(object s, EventArgs e) => OnTextChanged(e);

    #endregion
  }
}
