/*
 * A DropDown that joins theme refreshes; its UpdateTheme does nothing unless overridden.
 */
using Eto.Forms;

using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Controls;

public abstract class BaseDropDown : DropDown, IThemeable
{
  #region Public Methods

  public virtual void UpdateTheme()
  {
  }

  #endregion
}
