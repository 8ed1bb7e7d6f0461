/*
 * Renders one labelled row holding a three-way choice (default, yes or no) as a drop-down bound to
 * an OptionViewModel, with an optional tip dot beside the label. Callers load a stored value with
 * Set and read it back with Get, where null means keep the default. Enable and Disable switch the
 * row between its three-choice state and a single disabled entry, keeping the view model and the
 * drop-down in step.
 */
#region Usings

using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Themes;

#endregion

namespace RhinoCodeEditor.Editor.Controls;

/// <summary>
///     Represents an option selector control
/// </summary>
sealed class OptionSelector : TableRow, IThemeable
{
  #region Controls

  private readonly DropDown _dropDown;
  /// <summary>
  /// Stays null when the one-argument constructor is used.
  /// </summary>
  private readonly TipDot _tipDot;

  #endregion

  #region ViewModel

  private readonly OptionViewModel _vm;
  public bool? DefaultValue { get => _vm.DefaultValue; set => _vm.DefaultValue = value; }
  public string YesText { get => _vm.YesText; set => _vm.YesText = value; }
  public string NoText { get => _vm.NoText; set => _vm.NoText = value; }
  public string DisabledText { get => _vm.DisabledText; set => _vm.DisabledText = value; }

  #endregion

  #region Constructor

  /// <summary>
  ///     Initializes a new instance of <see cref="OptionSelector"/>
  /// </summary>
  public OptionSelector(string text)
  {
    _vm = new();
    _dropDown = new() { Width = 200 };
    // Add name row
    Cells.Add(new()
    {
      ScaleWidth = true,
      Control = new Label()
      {
        Text = text,
        Style = "dialogs.leftLabel"
      }
    });
    Cells.Add(_dropDown);
    _dropDown.DataStore = _vm;
  }
  /// <summary>
  ///     Initializes a new instance of <see cref="OptionSelector"/> with tooltip
  /// </summary>
  public OptionSelector(string text, string tooltip)
  {
    _vm = new();
    _dropDown = new() { Width = 200 };
    _tipDot = new(tooltip);
    // Add name row
    Cells.Add(new()
    {
      ScaleWidth = true,
      Control = new StackLayout()
      {
        Style = "dialogs.horizStackLayout",
        Items =
        {
          new Label()
          {
            Text = text,
            Style = "dialogs.leftLabel"
          },
          _tipDot
        },
      }
    });
    Cells.Add(_dropDown);
    _dropDown.DataStore = _vm;
  }

  #endregion

  #region Methods

  /// <summary>
  /// The null-conditional call covers rows built without a tooltip, whose tip dot is null.
  /// </summary>
  public void UpdateTheme() => _tipDot?.UpdateTheme();

  public void Set(bool? enabled)
  {
    // While the row is disabled the list holds only the disabled item, so Set leaves the selection
    // alone. Otherwise Set(true) selects the yes key, Set(false) the no key and Set(null) the
    // default key.
    if (_dropDown.Enabled)
    {
      if (enabled.HasValue)
        _dropDown.SelectedKey = enabled.Value ? "yes" : "no";
      else _dropDown.SelectedKey = "default";
    }
  }
  public bool? Get()
  {
    // The default and disabled keys both fall to the discard arm, so Get returns null for either.
    return _dropDown.SelectedKey switch
    {
      "yes" => true,
      "no" => false,
      _ => null,
    };
  }
  public void Enable()
  {
    _vm.Enabled = true;
    _dropDown.Enabled = true;
  }

  public void Disable()
  {
    _vm.Enabled = false;
    _dropDown.Enabled = false;
    // The view model has already replaced its items with the single disabled entry, so index 0
    // selects it.
    _dropDown.SelectedIndex = 0;
  }

  #endregion
}
