/*
 * Adapts the shared icon button to the editor's styling interface, restyling it by reapplying the
 * current theme.
 */
namespace RhinoCodeEditor.Editor.Controls
{
  internal class IconButton : RhinoCodeEditor.Controls.IconButton, IStyledControl
  {
    public StyleScope StyleScope { get; protected set; } = StyleScope.Theme;
    public IconButton(string iconId, bool compact = true) : base(iconId, compact) { }
    public virtual void UpdateStyle(RCE rce) => UpdateTheme();
  }
}
