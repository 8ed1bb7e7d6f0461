/*
 * Caches one icon id's images in five styles at one size, filled from the active theme by
 * UpdateTheme. TryGetIcon serves those five styles from the cache and asks the active theme for
 * any other combination of flags. GetIcon wraps it and returns null when nothing is found.
 * Changing IconId or Size does not refresh the cache until UpdateTheme is called again.
 */
using Eto.Drawing;

using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Controls;

public sealed class IconSet : IThemeable
{
  #region Private Fields

  private Icon? m_icon;
  private Icon? m_iconHover;
  private Icon? m_iconHighlighted;
  private Icon? m_iconHighlightedHover;
  private Icon? m_iconDisabled;

  #endregion

  #region Public Properties

  public string IconId { get; set; } = string.Empty;
  public IconSize Size { get; set; } = IconSize.Default;

  #endregion

  #region Constructors

  public IconSet(string iconId, IconSize size)
  {
    IconId = iconId;
    Size = size;
  }

  #endregion

  #region Public Methods

  public bool TryGetIcon(IconStyle iconStyle, out Icon? icon)
  {
    // A cached style always reports success, even when its icon is still null because UpdateTheme
    // has not run or the theme had no icon for it.
    switch (iconStyle)
    {
      case IconStyle.Default:
        {
          icon = m_icon;
          return true;
        }
      case IconStyle.Hover:
        {
          icon = m_iconHover;
          return true;
        }
      case IconStyle.Highlighted:
        {
          icon = m_iconHighlighted;
          return true;
        }
      case IconStyle.Highlighted | IconStyle.Hover:
        {
          icon = m_iconHighlightedHover;
          return true;
        }
      case IconStyle.Disabled:
        {
          icon = m_iconDisabled;
          return true;
        }
    }

    return ThemeRegistry.ActiveTheme.TryGetIcon(IconId, out icon, iconStyle, Size);
  }

  public Icon? GetIcon(IconStyle iconStyle)
  {
    return TryGetIcon(iconStyle, out var icon) ? icon : null;
  }

  public void UpdateTheme()
  {
    var theme = ThemeRegistry.ActiveTheme;

    // A style the theme cannot supply keeps its earlier cached icon.
    if (theme.TryGetIcon(IconId, out var icon, IconStyle.Default, Size))
      m_icon = icon;

    if (theme.TryGetIcon(IconId, out icon, IconStyle.Hover, Size))
      m_iconHover = icon;

    if (theme.TryGetIcon(IconId, out icon, IconStyle.Highlighted, Size))
      m_iconHighlighted = icon;

    if (theme.TryGetIcon(IconId, out icon, IconStyle.Highlighted | IconStyle.Hover, Size))
      m_iconHighlightedHover = icon;

    if (theme.TryGetIcon(IconId, out icon, IconStyle.Disabled, Size))
      m_iconDisabled = icon;
  }

  #endregion
}
