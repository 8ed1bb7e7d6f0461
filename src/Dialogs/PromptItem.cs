/*
 * Base row for prompt lists: a one-row table holding the inherited image container and a title
 * label bound to Title, colored by whether the item is enabled. Subclasses set Title, Group and
 * the image and override OnSelected, which Select runs. Both text colors start at default values
 * until UpdateTheme loads the theme.
 */
using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Dialogs
{
  internal abstract class PromptItem : ControlListItem
  {
    public string Group { get; protected set; } = string.Empty;

    protected Color       m_textColor;
    protected Color       m_disabledTextColor;
    protected TableLayout m_layout;
    protected readonly Label m_titleLabel = new Label();

    public PromptItem()
    {
      m_titleLabel.Bind(t => t.Text, this, i => i.Title);
      // A binding with a null getter only listens: every change of Enabled calls UpdateLabelColor
      // instead of writing a value.
      m_titleLabel.Bind(Binding.Delegate<Label, bool>(null, (l, e) => UpdateLabelColor()),
                        Binding.Property(this, (PromptItem i) => i.Enabled),
                        DualBindingMode.OneWay);

      m_layout = new TableLayout()
      {
        Spacing = new Size(Theme.LayoutSpacing, 0),
        Padding = new Padding(Theme.LayoutPadding, 5),
        Rows =
        {
          new TableRow()
          {
            Cells =
            {
              m_imageContainer, m_titleLabel,
            }
          },
        }
      };

      MinimumSize = MinimumSize with { Height = Theme.ItemHeight };
      Content = m_layout;
    }

    public void Select()
    {
      OnSelected();
    }

    public override void UpdateTheme()
    {
      base.UpdateTheme();

      var theme = ThemeRegistry.ActiveTheme;
      m_textColor = theme.ActiveTextColor;
      m_disabledTextColor = theme.TextColor;

      // Set the default icon size:
      var size = theme.GetIconSize(IconSize.Compact);
      // The container is fixed to the compact icon size, matching the IconSize.Compact icons that
      // the subclasses load.
      m_imageContainer.Width = size.Width;
      m_imageContainer.Height = size.Height;

      UpdateLabelColor();
    }

    private void UpdateLabelColor()
    {
      // Until UpdateTheme has run, both colors are the default Color value.
      m_titleLabel.TextColor = Enabled ? m_textColor : m_disabledTextColor;
    }
  }
}
