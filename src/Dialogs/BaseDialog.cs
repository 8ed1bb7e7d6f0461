/*
 * Base class for modal dialogs owned by a parent window. The constructor sets the owner, installs
 * `Styles` as the style provider, and registers named Eto styles for layouts, inputs, buttons and
 * labels, which subclasses apply by name. `Canceled` starts true, and only `Submit` sets it false.
 * `SetSize` clamps the requested client size to the screen's working area. `UpdateTheme` is an
 * empty hook that subclasses override.
 */
using System;
using System.Runtime.CompilerServices;
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Themes;
using Rhino.UI;
using Label = Eto.Forms.Label;
using TextAlignment = Eto.Forms.TextAlignment;


namespace RhinoCodeEditor.Dialogs;

public abstract class BaseDialog : Dialog, IThemeable {

  /// <summary>
  /// Starts true, so any close that doesn't go through `Submit` reads as canceled, including
  /// Escape, `Cancel` and the window's close button.
  /// </summary>
  public bool Canceled { get; private set; } = true;


  public BaseDialog (Window window) {
    Owner = window;
    // The provider is assigned before the styles are added, and controls in this dialog resolve
    // names such as "dialogs.button" through it.
    StyleProvider = Styles;

    this.UseRhinoStyle ();

    Styles.Add<TableLayout> ("dialogs.tableContent", ct => {
      ct.Padding = new (10, 10);
      ct.Spacing = new (5, 5);
    });

    Styles.Add<StackLayout> ("dialogs.stackContent", cs => {
      cs.Padding = new (10, 10);
      cs.Spacing = 5;
    });

    Styles.Add<TableLayout> ("dialogs.tableLayout", t => {
      t.Spacing = new (5, 5);
    });

    Styles.Add<TableLayout> ("dialogs.tableLayoutAsItem", t => {
      t.Spacing = new (5, 5);
      // Eto padding is left, top, right, bottom, so this leaves 5 px only below a nested table.
      t.Padding = new (0, 0, 0, 5);
    });

    Styles.Add<StackLayout> ("dialogs.stackLayout", s => {
      s.Spacing = 5;
    });

    Styles.Add<StackLayout> ("dialogs.horizStackLayout", s => {
      s.Orientation = Orientation.Horizontal;
      s.HorizontalContentAlignment = HorizontalAlignment.Left;
      s.VerticalContentAlignment = VerticalAlignment.Center;
      // Lines up the labels of the stacked items.
      s.AlignLabels = true;
      s.Spacing = 5;
    });
    Styles.Add<StackLayout> ("dialogs.horizRightStackLayout", s => {
      s.Orientation = Orientation.Horizontal;
      s.HorizontalContentAlignment = HorizontalAlignment.Right;
      s.VerticalContentAlignment = VerticalAlignment.Center;
      s.AlignLabels = true;
      s.Spacing = 5;
    });
    Styles.Add<StackLayout> ("dialogs.stackLayoutAsItem", s => {
      s.Spacing = 5;
      s.Padding = new (0, 0, 0, 5);
    });

    Styles.Add<TextBox> ("dialogs.textBox", ct => {
      ct.Height = 24;
    });

    Styles.Add<DropDown> ("dialogs.dropDown", ct => {
      ct.Height = 24;
    });

    Styles.Add<Button> ("dialogs.button", ct => {
      ct.MinimumSize = new Size (100, 24);
    });

    Styles.Add<Label> ("dialogs.leftLabel", ct => {
      ct.TextAlignment = TextAlignment.Left;
      ct.VerticalAlignment = VerticalAlignment.Center;
    });
    Styles.Add<Label> ("dialogs.leftTopLabel", ct => {
      ct.TextAlignment = TextAlignment.Left;
      ct.VerticalAlignment = VerticalAlignment.Top;
    });
    Styles.Add<Label> ("dialogs.rightLabel", ct => {
      ct.TextAlignment = TextAlignment.Right;
      ct.VerticalAlignment = VerticalAlignment.Center;
    });
    Styles.Add<Label> ("dialogs.textNote", ct => {
      ct.TextColor = SystemColors.DisabledText;
      // One point below the default system font size; for example, a default of 9 gives 8.
      ct.Font = SystemFonts.Default (SystemFonts.Default ().Size - 1);
      ct.Wrap = WrapMode.Word;
    });
  }


  /// <summary>
  /// `Canceled` is set before `Close` so a caller that reads it after the dialog returns sees the
  /// submitted result.
  /// </summary>
  protected virtual void Submit () {
    Canceled = false;
    Close ();
  }


  protected virtual void Cancel () {
    Canceled = true;
    Close ();
  }


  public void SetSize (Size size, Size minSize) {
    // `Convert.ToInt16` rounds the float working-area size and throws `OverflowException` for
    // values above 32767.
    var workingWidth = Convert.ToInt16 (Screen.WorkingArea.Width);
    var workingHeight = Convert.ToInt16 (Screen.WorkingArea.Height);
    // Each axis is clamped separately; for example, a requested 1600x1200 on a 1920x1040 working
    // area gives 1600x1040.
    ClientSize = new (
      Math.Min (size.Width, workingWidth),
      Math.Min (size.Height, workingHeight)
    );

    // `minSize` is applied as given, without the clamp used for the client size.
    MinimumSize = minSize;
  }


  protected override void OnKeyDown (KeyEventArgs e) {
    base.OnKeyDown (e);

    // Escape closes without touching `Canceled`, so it stays true unless `Submit` already ran;
    // marking the event handled stops further key processing.
    if (e.Key == Keys.Escape) {
      e.Handled = true;
      Close ();
    }
  }


  /// <summary>
  /// Empty hook for theme changes; subclasses override it.
  /// </summary>
  public virtual void UpdateTheme () { }
}
