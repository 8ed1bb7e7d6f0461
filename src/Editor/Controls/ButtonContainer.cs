/*
 * A panel sized to the active theme's icon dimensions that switches between the compact and
 * default sizes.
 */
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Editor.Controls
{
  internal class ButtonContainer : Panel, IStyledControl
  {
    private bool _compact = true;

    /// <summary>
    /// Both sizes stay empty until UpdateStyle reads them from the theme, and they are applied only
    /// when IsCompact is set, so setting IsCompact before UpdateStyle gives a zero size.
    /// </summary>
    private Size _defaultSize = Size.Empty;
    private Size _compactSize = Size.Empty;

    public StyleScope StyleScope { get; protected set; } = StyleScope.Theme;

    public ButtonContainer(bool compact = true)
    {
      _compact = compact;
    }

    public bool IsCompact
    {
      get => _compact;
      set
      {
        _compact = value;
        UpdateSize();
      }
    }

    public virtual void UpdateStyle(RCE rce)
    {
      Theme t = ThemeRegistry.ActiveTheme;
      _defaultSize = t.GetIconSize(IconSize.Default);
      _compactSize = t.GetIconSize(IconSize.Compact);
    }

    private void UpdateSize()
    {
      Width = _compact ? _compactSize.Width : _defaultSize.Width;
      Height = _compact ? _compactSize.Height : _defaultSize.Height;
    }
  }
}
