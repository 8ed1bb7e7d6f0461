/*
 * A Label that joins theme refreshes; its UpdateTheme does nothing unless overridden.
 */
using Eto.Forms;

using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Controls;

public abstract class BaseLabel : Label, IThemeable
{
  #region Public Methods

  public virtual void UpdateTheme()
  {
  }

  #endregion
}
