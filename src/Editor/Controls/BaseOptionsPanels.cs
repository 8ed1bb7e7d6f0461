/*
 * Defines abstract base containers for editor panels and option tab pages that take the active
 * theme's field color as their background when restyled. Tab pages refresh their own theme first
 * and must supply their own option update and reset logic.
 */
using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Editor.Controls
{
  #region Common Containers

  internal abstract class BaseRCEPanel : BasePanel, IStyledControl
  {
    public StyleScope StyleScope { get; protected set; } = StyleScope.Theme;
    protected BaseRCEPanel() { }

    public virtual void UpdateStyle(RCE rce)
    {
      BackgroundColor = ThemeRegistry.ActiveTheme.FieldColor;
    }
  }

  internal abstract class BaseTabPageOptions : BaseTabPage, IStyledControl
  {
    public abstract void UpdateOptions();
    public abstract void ResetOptions();

    StyleScope
      IStyledControl.StyleScope { get; }

    public virtual void UpdateStyle(RCE rce)
    {
      UpdateTheme();
      BackgroundColor = ThemeRegistry.ActiveTheme.FieldColor;
    }
  }

  #endregion
}
