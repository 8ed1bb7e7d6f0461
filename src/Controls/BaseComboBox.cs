using Eto.Forms;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Controls
{
  /// <summary>
  /// Base implementation for a <see cref="ComboBox"/>.
  /// </summary>
  public abstract class BaseComboBox : ComboBox, IThemeable
  {
    /// <summary>
    /// Does nothing by default; subclasses override it to apply theme colours.
    /// </summary>
    public virtual void UpdateTheme() { }
  }
}
