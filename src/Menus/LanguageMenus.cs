/*
 * Menu items that carry a language, and optionally a storage site, and pass them to a callback on
 * click. On a theme change each one looks up its language icon again.
 */
using System;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.Themes;
using Rhino.Runtime.Code.Languages;

namespace RhinoCodeEditor.Menus
{
  class LanguageMenuItem : Eto.Forms.ButtonMenuItem, IThemeable
  {
    private ILanguage _language;
    private readonly Action<ILanguage> _onClick;

    public LanguageMenuItem(ILanguage lang, Action<ILanguage> onClick)
    {
      _language = lang;
      _onClick = onClick;
    }

    public void UpdateTheme()
    {
      // When no icon is found for the language, the item keeps its current image.
      if (ThemeRegistry.ActiveTheme.TryGetIcon(_language.Id, out var icon, iconSize: IconSize.Menu))
      {
        Image = icon;
      }
    }
    protected override void OnClick(EventArgs e)
    {
      // Base handling runs first, so Click subscribers see the click before the callback runs.
      base.OnClick(e);
      _onClick(_language);
    }
  }
  class LanguageStorageSiteMenuItem : Eto.Forms.ButtonMenuItem, IThemeable
  {
    private ILanguage _language;
    private readonly IStorageSite _storagesite;
    private readonly Action<IStorageSite,ILanguage> _onClick;

    public LanguageStorageSiteMenuItem(ILanguage lang, IStorageSite storageSite, Action<IStorageSite, ILanguage> onClick)
    {
      _language = lang;
      _storagesite = storageSite;
      _onClick = onClick;
    }

    public void UpdateTheme()
    {
      if (ThemeRegistry.ActiveTheme.TryGetIcon(_language.Id, out var icon, iconSize: IconSize.Menu))
      {
        Image = icon;
      }
    }
    protected override void OnClick(EventArgs e)
    {
      base.OnClick(e);
      // Passes back the site and language given at construction, in that order.
      _onClick(_storagesite,_language);
    }
  }
}
