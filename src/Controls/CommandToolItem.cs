/*
 * A toolbar item for a BaseCommand that binds text, tooltip, enabled and highlighted state to the
 * command and shows one of two cached icons. UpdateTheme fetches the compact default and
 * highlighted icons from the active theme and centers each in a 20 by 20 image. The Highlighted
 * setter then only switches between the two. Until UpdateTheme has run, both icons are null and
 * the item shows no image.
 */
using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.Commands;
using RhinoCodeEditor.Extensions;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Controls;

internal class CommandToolItem : ButtonToolItem, IThemeable
{
  #region Public Properties

  public static Size ToolItemImageSize { get; } = new Size(20, 20);

  public string IconId { get; }

  public bool Highlighted
  {
    get => _highlighted;
    set
    {
      _highlighted = value;
      Image = Highlighted ? m_iconHighlighted : m_icon;
    }
  }

  #endregion

  #region Protected Fields

  /// <summary>
  /// Non-highlighted icon (default).
  /// </summary>
  protected Icon? m_icon;
  /// <summary>
  /// Highlighted icon.
  /// </summary>
  protected Icon? m_iconHighlighted;

  #endregion

  #region Private Fields

  private bool _highlighted;

  #endregion

  #region Constructors

  /// <summary>
  /// Initializes a new instance of the <see cref="CommandToolItem"/> class.
  /// </summary>
  /// <param name="command">The command.</param>
  public CommandToolItem(BaseCommand command)
    : base(command)
  {
    IconId = command.IconId;

    this.Bind(b => b.Text, command, c => c.Title);
    this.Bind(b => b.ToolTip, command, c => c.Description);
    this.Bind(b => b.Enabled, command, c => c.Enabled);
    this.Bind(b => b.Highlighted, command, c => c.Highlighted);
  }

  #endregion

  #region Public Methods

  public virtual void UpdateTheme()
  {
    var theme = ThemeRegistry.ActiveTheme;

    // If the theme lacks this style, the earlier icon is kept rather than cleared.
    if (theme.TryGetIcon(IconId, out var icon, IconStyle.Default, IconSize.Compact))
      m_icon = icon!.CenterIconToSize(ToolItemImageSize);
    if (theme.TryGetIcon(IconId, out icon, IconStyle.Highlighted, IconSize.Compact))
      m_iconHighlighted = icon!.CenterIconToSize(ToolItemImageSize);

    Image = Highlighted ? m_iconHighlighted : m_icon;
  }

  #endregion
}
