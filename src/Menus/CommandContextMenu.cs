/*
 * Builds menus for the editor and passes theme changes down through them. Helper methods fill a
 * submenu with one item per language, or with one group of language items per storage site, and
 * bind each click to a callback. The menu, menu bar and submenu classes refresh only those
 * children that implement IThemeable. CommandMenuItem keeps its text, tooltip, enabled state and
 * highlight tied to a command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Forms;
using RhinoCodeEditor.Themes;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;
using RhinoCodeEditor.Extensions;

namespace RhinoCodeEditor.Menus {
  class CommandContextMenu : ContextMenu, IThemeable
  {
    #region Protected methods

    /// <summary>
    /// Formats each title through titleFormat. For example, "New {0}" and a language titled X give
    /// "New X".
    /// </summary>
    protected static void BuildLanguageMenu(ISubmenu menu, IEnumerable<ILanguage> languages, Action<ILanguage> onClick, string titleFormat = "{0}")
    {
      foreach (var language in languages)
      {
        ThemeRegistry.ActiveTheme.TryGetIcon(language.Id, out var icon, iconSize: IconSize.Menu);
        menu.Items.Add(new LanguageMenuItem(language, onClick) { Text = string.Format(titleFormat, language.GetTitle()), Image = icon });
      }
    }
    /// <summary>
    /// For each site that can open a Form, adds a disabled label with the site name and then every
    /// language. With 2 sites and 3 languages, that is 2 labels plus 6 items, 8 entries in all.
    /// </summary>
    protected static void BuildLanguageFromStorageMenu(ISubmenu menu, IEnumerable<ILanguage> languages, Action<IStorageSite, ILanguage> onClick, string titleFormat = "{0}")
    {
      foreach (var storageSite in RhinoCode.StorageSites.WhereCanOpen<Form>())
      {
        menu.Items.Add(new LabelMenuItem { Text = storageSite.Id.Name });
        foreach (var language in languages)
        {
          ThemeRegistry.ActiveTheme.TryGetIcon(language.Id, out var icon, iconSize: IconSize.Menu);
          menu.Items.Add(new LanguageStorageSiteMenuItem(language, storageSite, onClick) { Text = string.Format(titleFormat, language.GetTitle()), Image = icon });
        }
      }
    }

    /// <summary>
    /// These use the string-only constructor, so the id becomes the icon id and the item has no
    /// command bindings.
    /// </summary>
    protected static CommandMenuItem BuildCopyMenu() => new("editor.copyCodePath") { Text = Rhino.UI.Localization.LocalizeString("Copy Path", 571), ToolTip = Rhino.UI.Localization.LocalizeString("Copy path of script to clipboard", 572) };
    protected static CommandMenuItem BuildRevealMenu() => new("editor.revealCode") { Text = Rhino.UI.Localization.LocalizeString("Reveal in File Explorer", 575), ToolTip = Rhino.UI.Localization.LocalizeString("Reveal script in file explorer", 576) };

    #endregion

    public virtual void UpdateTheme()
    {
      // Children that do not implement IThemeable are skipped.
      foreach (var item in Items.OfType<IThemeable>())
        item.UpdateTheme();
    }
  }

  class CommandMenu : MenuBar, IThemeable
  {
    public virtual void UpdateTheme()
    {
      foreach (var item in Items.OfType<IThemeable>())
        item.UpdateTheme();
    }
  }
  
  class CommandMenuItem : BaseButtonMenu
  {
    public CommandMenuItem(string iconId) : base(iconId) { }
    public CommandMenuItem(Commands.BaseCommand command) : base(command.IconId, command)
    {
      CreateBindings(command);
    }
    /// <summary>
    /// Each binding lives until Unbind in BaseButtonMenu.Dispose. The Enabled and Highlighted
    /// bindings go through BaseButtonMenu's setters, so a change on the command also swaps the
    /// icon.
    /// </summary>
    protected virtual void CreateBindings(Commands.BaseCommand command)
    {
      this.Bind(b => b.Text, command, c => c.Title);
      this.Bind(b => b.ToolTip, command, c => c.Description);
      this.Bind(b => b.Enabled, command, c => c.Enabled);
      this.Bind(b => b.Highlighted, command, c => c.Highlighted);
    }
  }
  class CommandSubMenu : SubMenuItem, IThemeable
  {
    public void UpdateTheme()
    {
      foreach (var item in Items.OfType<IThemeable>())
        item.UpdateTheme();
    }
  }
}
