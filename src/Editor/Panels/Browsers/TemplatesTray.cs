/*
 * Lists script templates in an explorer tray and adds a button for
 * TemplatesOpenTemplateItemCommand beside the base tray's commands. The change-directory command
 * is passed only when allowDirChange is true. Templates are read through StoredTemplateLibrary.
 */
using System;
using System.Collections.Generic;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;
using RhinoCodeEditor.Editor.Commands;

namespace RhinoCodeEditor.Editor.Panels.Browsers;

internal sealed class TemplatesTray : BaseExplorerTray<
  TemplatesChangeDirectoryCommand,
  TemplatesOpenItemCommand,
  TemplatesAddItemCommand,
  TemplatesRenameItemCommand,
  TemplatesRemoveItemCommand>
{
  public override BrowsersTray TrayType => BrowsersTray.Templates;

  private readonly BaseCommand _openTemplateCommand;
  public ICollection<Rhino.Runtime.Code.Template> ScriptTemplates { get; set; } = new HashSet<Rhino.Runtime.Code.Template>();

  public TemplatesTray(RCE rce, bool allowDirChange) : base(
    rce,
    Localization.LocalizeString("Templates", 388),
    rce.ActiveCommands.Find<TemplatesOpenItemCommand>(),
    rce.ActiveCommands.Find<TemplatesAddItemCommand>(),
    rce.ActiveCommands.Find<TemplatesRenameItemCommand>(),
    rce.ActiveCommands.Find<TemplatesRemoveItemCommand>(),
    allowDirChange ? rce.ActiveCommands.Find<TemplatesChangeDirectoryCommand>() : null, false)
  {
    _openTemplateCommand = rce.ActiveCommands.Find<TemplatesOpenTemplateItemCommand>();
    m_fullTray.AddToTray(_openTemplateCommand.CreateButton(true), false);

    // Adds directory-change updates to this tray's scope, so UpdateState runs when the editor
    // reports one.
    StateScope |= StateScope.BrowserDirectoryChanged;
  }

  public override void UpdateState(RCE rce)
  {
    base.UpdateState(rce);

    // Explores only when the editor is not embedded and the update reports a browser directory
    // change.
    if (!(rce.LaunchOptions.Embedded || !rce.ActiveState.CurrentChange.BrowserDirectoryChanged))
    {
      Explore(rce, rce.ActiveState.TemplatesDirectory);
    }
  }

  protected override ILibrary CreateLibrary(IStorageSite site, Uri directory, LanguageSpec languageSpec) =>
    new StoredTemplateLibrary(site, directory, languageSpec);
}
