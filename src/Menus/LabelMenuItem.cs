/*
 * Disabled menu entry that shows text as a header. A theme change leaves it as it is.
 */
using Eto.Forms;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Menus
{
  class LabelMenuItem : ButtonMenuItem, IThemeable
  {
    public LabelMenuItem()
    {
      Enabled = false;
    }

    public void UpdateTheme() { }
  }
}
