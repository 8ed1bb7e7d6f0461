/*
 * Header row that titles a group in the prompt list and cannot be selected. Passes accepts every
 * filter, so the header stays listed while its items are filtered, and UpdateTheme sets its colors
 * from the theme.
 */
using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Dialogs
{
  internal sealed class PromptGroupItem : PromptItem
  {
    private readonly Label _header;

    public PromptGroupItem(string header)
    {
      _header = new Label()
      {
        TextAlignment = TextAlignment.Center,
        VerticalAlignment = VerticalAlignment.Center,
        Text = header,
      };

      Selectable = false;
      // The group height from Theme replaces the item height that the base constructor set.
      MinimumSize = MinimumSize with { Height = Theme.ItemGroupHeight };
      Content = new TableLayout()
      {
        BackgroundColor = Colors.White,
        Rows = { _header },
      };
    }

    /// <summary>
    /// The header stays visible whatever the search term.
    /// </summary>
    public override bool Passes(string filter) => true;

    public override void UpdateTheme()
    {
      base.UpdateTheme();

      var theme = ThemeRegistry.ActiveTheme;
      _header.TextColor = theme.PromptInputGroupTextColor;
      Content.BackgroundColor = theme.PromptInputGroupColor;
    }
  }
}
