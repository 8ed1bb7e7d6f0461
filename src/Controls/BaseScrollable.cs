/*
 * A Scrollable that turns off the WPF handler's border when built. It joins theme refreshes
 * through an UpdateTheme that does nothing unless overridden.
 */
using Eto.Forms;
using Eto.Wpf.Forms.Controls;

using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Controls;

public abstract class BaseScrollable : Scrollable, IThemeable
{
  #region Constructors

  public BaseScrollable()
  {
    ((ScrollableHandler)Handler!).Border = BorderType.None;
  }

  #endregion

  #region Public Methods

  public virtual void UpdateTheme()
  {
  }

  #endregion
}
