/*
 * A Splitter whose theme refresh paints its background in the active theme's border color.
 */
using Eto.Forms;

using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Controls;

public abstract class BaseSplitter : Splitter, IThemeable
{
  #region Public Methods

  public virtual void UpdateTheme()
  {
    BackgroundColor = ThemeRegistry.ActiveTheme.BorderColor;
  }

  #endregion
}
