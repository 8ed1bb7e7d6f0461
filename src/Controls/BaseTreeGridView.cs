/*
 * A TreeGridView that reaches into its native WPF DataGrid in the constructor. There it narrows
 * the vertical scroll bar and makes rows and cells borderless with transparent backgrounds.
 * BackgroundColor only re-exposes the inherited property, and UpdateTheme does nothing unless
 * overridden.
 */
using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.Themes;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Application = System.Windows.Application;
using Brushes = System.Windows.Media.Brushes;
using Color = Eto.Drawing.Color;
using Control = System.Windows.Controls.Control;

namespace RhinoCodeEditor.Controls;

public abstract class BaseTreeGridView : TreeGridView, IThemeable
{
  #region Private Fields

  private readonly DataGrid _dg;

  #endregion

  #region Public Properties

  public new Color BackgroundColor
  {
    get => base.BackgroundColor;
    set => base.BackgroundColor = value;
  }

  #endregion

  #region Constructors

  public BaseTreeGridView()
  {
    _dg = (DataGrid)this.ToNative();

    UpdateScrollBarStyle();
    UpdateCellStyles();
  }

  #endregion

  #region Public Methods

  public virtual void UpdateTheme()
  {
  }

  #endregion

  #region Private Methods

  private void UpdateScrollBarStyle()
  {
    // Removing the key first lets Add succeed even when the grid already holds a width for it. The
    // new width applies to this grid's resources only.
    _dg.Resources.Remove(SystemParameters.VerticalScrollBarWidthKey);
    _dg.Resources.Add(SystemParameters.VerticalScrollBarWidthKey, 5.0);
  }

  private void UpdateCellStyles()
  {
    var transparent = Brushes.Transparent;

    // Each new style is based on the application's default style for its type, found by
    // TryFindResource or null if there is none. Only border thickness and background are
    // overridden, and the rest of the look is inherited.
    var newRowStyle = new Style(typeof(DataGridRow), Application.Current.TryFindResource(typeof(DataGridRow)) as Style);
    newRowStyle.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0.0)));
    newRowStyle.Setters.Add(new Setter(Control.BackgroundProperty, transparent));

    var newCellStyle = new Style(typeof(DataGridCell), Application.Current.TryFindResource(typeof(DataGridCell)) as Style);
    newCellStyle.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0.0)));
    newCellStyle.Setters.Add(new Setter(Control.BackgroundProperty, transparent));

    _dg.RowStyle = newRowStyle;
    _dg.CellStyle = newCellStyle;
  }

  #endregion
}
