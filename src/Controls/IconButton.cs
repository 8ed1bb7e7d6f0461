using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.Themes;

using System;

namespace RhinoCodeEditor.Controls;

/// <summary>
/// A button that displays an icon and can be clicked.
/// </summary>
internal class IconButton : BaseIconView
{
  #region Public Events

  public event EventHandler Click;

  #endregion

  #region Public Constructors

  /// <summary>
  /// Creates a new instance of <see cref="IconButton"/>.
  /// </summary>
  /// <param name="iconId">The icon id.</param>
  /// <param name="compact">Whether to use compact icon size.</param>
  public IconButton(string iconId, bool compact)
    : base(iconId, compact)
  {
  }

  #endregion

  #region Protected Methods

  /// <summary>
  /// Click is raised only while enabled, on mouse release.
  /// </summary>
  protected override void OnMouseUp(MouseEventArgs e)
  {
    if (Enabled)
    {
      Click?.Invoke(this, e);
    }

    base.OnMouseUp(e);
  }

  #endregion
}
