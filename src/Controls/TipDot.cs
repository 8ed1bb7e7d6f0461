/*
 * Shows the theme's tip-dot icon with the given text as tooltip; UpdateTheme keeps the previous
 * image if the icon is missing.
 */
using Eto.Forms;

using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Controls {
  /// <summary>
  /// Tip dot image.
  /// </summary>
  internal sealed class TipDot : ImageView, IThemeable {
    public TipDot(string tip) {
      ToolTip = tip;
    }

    /// <inheritdoc />
    public void UpdateTheme() {
      if (ThemeRegistry.ActiveTheme.TryGetIcon("editor.tipDot", out var icon))
        Image = icon;
    }
  }
}
