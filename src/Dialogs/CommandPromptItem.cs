/*
 * Prompt row that stands for one editor command. Its title, tooltip, enabled state and highlight
 * are bound to the command's properties. Its icons come from the theme by the command's icon id,
 * and choosing the row runs the command.
 */
using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.Commands;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Dialogs
{
  internal class CommandPromptItem : PromptItem
  {
    protected Icon m_icon;
    protected Icon m_iconHighlighted;

    private bool _cmdHighlighted;

    public BaseCommand Command { get; }

    public bool Highlighted
    {
      get => _cmdHighlighted;
      set
      {
        Image = (Focused ? m_iconHighlighted : m_icon);
        _cmdHighlighted = value;
      }
    }

    public CommandPromptItem(BaseCommand command)
    {
      this.Bind(b => b.Title, command, c => c.Title);
      this.Bind(b => b.ToolTip, command, c => c.Description);
      this.Bind(b => b.Enabled, command, c => c.Enabled);
      this.Bind(b => b.Highlighted, command, c => c.Highlighted);

      m_layout.Spacing = new Size(Theme.LayoutSpacing, 0);
      m_layout.Padding = new Padding(Theme.LayoutPadding, 0);

      Command = command;
      Group = command.Group;
    }

    public override void UpdateTheme()
    {
      base.UpdateTheme();

      var theme = ThemeRegistry.ActiveTheme;
      // The default and highlighted icons are looked up separately, and a failed lookup keeps the
      // earlier icon.
      if (theme.TryGetIcon(Command.IconId, out var icon, IconStyle.Default, IconSize.Compact))
      {
        m_icon = icon;
      }
      if (theme.TryGetIcon(Command.IconId, out var iconHighlighted, IconStyle.Highlighted, IconSize.Compact))
      {
        m_iconHighlighted = iconHighlighted;
      }

      // The highlighted icon shows only while the row has focus.
      Image = (Focused ? m_iconHighlighted : m_icon);
    }

    protected override void OnSelected()
    {
      base.OnSelected();
      // The command runs after the base selection handling.
      Command.Execute();
    }
  }
}
