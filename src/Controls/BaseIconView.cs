/*
 * Shows one icon from an IconSet and swaps the image as the highlight, hover and enabled states
 * change. Setting IconId or Compact to a new value reloads every style from the active theme
 * before redrawing. Highlighted and Hover only pick another cached image. Mouse enter and leave
 * toggle hover only while the control is enabled, and any change of Enabled clears hover.
 */
using Eto.Forms;

using RhinoCodeEditor.Themes;

using System;

namespace RhinoCodeEditor.Controls;

public abstract class BaseIconView : ImageView, IThemeable
{
  #region Properties

  public string IconId
  {
    get => m_iconSet.IconId;
    set
    {
      // Only a real change reloads, because UpdateTheme refetches all five styles from the theme.
      if (value != m_iconSet.IconId)
      {
        m_iconSet.IconId = value;
        UpdateTheme();
      }
    }
  }

  public bool Compact
  {
    get => m_iconSet.Size == IconSize.Compact;
    set
    {
      // Compare
      var compact = m_iconSet.Size == IconSize.Compact;
      if (value != compact)
      {
        m_iconSet.Size = value ? IconSize.Compact : IconSize.Default;
        UpdateTheme();
      }
    }
  }

  public bool Highlighted
  {
    get => m_isHighlighted;
    set
    {
      m_isHighlighted = value;
      UpdateImage();
    }
  }

  public bool Hover
  {
    get => m_isHover;
    set
    {
      m_isHover = value;
      UpdateImage();
    }
  }

  #endregion

  #region Protected Fields

  protected readonly IconSet m_iconSet;

  protected bool m_isHighlighted;
  protected bool m_isHover;

  #endregion

  #region Constructors

  public BaseIconView(string iconId, bool compact = false)
  {
    m_iconSet = new IconSet(iconId, compact ? IconSize.Compact : IconSize.Default);
    // The IconSet cache is empty until UpdateTheme fills it, so this first call leaves Image null.
    UpdateImage();
  }

  #endregion

  #region Public Methods

  public virtual void UpdateTheme()
  {
    m_iconSet.UpdateTheme();
    UpdateImage();
  }

  #endregion

  #region Protected Methods

  protected override void OnEnabledChanged(EventArgs e)
  {
    // Clears hover so a control disabled or re-enabled under the pointer does not keep its hover
    // image.
    m_isHover = false;
    UpdateImage();
  }

  protected virtual void UpdateImage()
  {
    var state = m_isHighlighted ? IconStyle.Highlighted : IconStyle.Default;
    // When not hovering, state is ORed with itself and stays the same.
    state |= m_isHover ? IconStyle.Hover : state;

    // Adds Disabled only when not enabled. For example, highlighted and disabled gives
    // Highlighted|Disabled, which IconSet has no cached slot for, so it fetches that image from
    // the active theme.
    state |= Enabled ? state : IconStyle.Disabled;

    Image = m_iconSet.GetIcon(state);
  }

  protected override void OnMouseEnter(MouseEventArgs e)
  {
    base.OnMouseEnter(e);

    if (Enabled)
    {
      Hover = true;
    }
  }

  protected override void OnMouseLeave(MouseEventArgs e)
  {
    base.OnMouseLeave(e);

    if (Enabled)
    {
      Hover = false;
    }
  }

  protected override void Dispose(bool disposing)
  {
    if (disposing)
    {
      this.Unbind();
    }

    base.Dispose(disposing);
  }

  #endregion
}
