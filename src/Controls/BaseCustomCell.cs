using Eto.Forms;

using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Controls
{
  /// <summary>
  /// Base implementation for a <see cref="CustomCell"/>.
  /// </summary>
  public abstract class BaseCustomCell : CustomCell, IThemeable
  {
    /// <summary>
    /// Does nothing by default; subclasses override it to apply theme colours.
    /// </summary>
    public virtual void UpdateTheme() { }
  }
}
