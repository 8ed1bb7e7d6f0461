/*
 * Base menu item with a themed icon set. Its image follows two states: the Highlighted flag and
 * Enabled. Setting either one through this type, or changing the theme, picks the icon again from
 * the set.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using RhinoCodeEditor.Themes;
using RhinoCodeEditor.Controls;

namespace RhinoCodeEditor.Menus
{
  public abstract class BaseButtonMenu : ButtonMenuItem, IThemeable
  {
    #region Private properties

    protected readonly IconSet m_iconSet;
    protected bool m_isHighlighted;

    #endregion

    #region Public properties

    public bool Highlighted
    {
      get => m_isHighlighted;
      set {
        m_isHighlighted = value;
        UpdateImage();
      }
    }
    /// <summary>
    /// This hides the base Enabled property, so the image is refreshed only when the value is set
    /// through this type.
    /// </summary>
    public new bool Enabled {
      get => base.Enabled;
      set {
        base.Enabled = value;
        UpdateImage();
      }
    }

    #endregion

    #region Constructor

    public BaseButtonMenu(string iconId) : base()
    {
      m_iconSet = new IconSet(
        iconId,
        IconSize.Menu
      );
    }

    public BaseButtonMenu(string iconId, Command command) : base(command)
    {
      m_iconSet = new IconSet(
        iconId,
        IconSize.Menu
      );
    }
    #endregion
    public virtual void UpdateTheme()
    {
      m_iconSet.UpdateTheme();
      UpdateImage();
    }

    private void UpdateImage()
    {
      var style = m_isHighlighted ? IconStyle.Highlighted : IconStyle.Default;
      // When enabled, OR-ing style with itself leaves it as it is. When disabled, the Disabled
      // flag is added, so a highlighted but disabled item asks for Highlighted with Disabled.
      style |= Enabled ? style : IconStyle.Disabled;
      Image = m_iconSet.GetIcon(style);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Removes the bindings that derived items may have created, such as those in
        // CommandMenuItem, before the base cleanup runs.
        this.Unbind();
      }
      base.Dispose(disposing);
    }
  }
}
