/*
 * A tray listing example scripts, built on the shared explorer tray base with the Examples open,
 * add, rename and remove commands found in the editor's active command set. It passes no
 * change-directory command and false as the base's last flag. It supplies the library that backs
 * the tree.
 */
namespace RhinoCodeEditor.Editor.Panels.Browsers;

using Commands;
using Rhino.Runtime.Code.Storage;

using Rhino.Runtime.Code.Languages;

using System;

/// <summary>
/// Create a new examples tree explorer.
/// </summary>
/// 
/// <param name="rce"></param>
sealed class ExamplesTray(RCE rce) :
BaseExplorerTray<
BaseCommand,
ExamplesOpenItemCommand,
ExamplesAddItemCommand,
ExamplesRenameItemCommand,
ExamplesRemoveItemCommand>(rce,
Rhino.UI.Localization.LocalizeString("Examples", 383),
rce.ActiveCommands.Find<ExamplesOpenItemCommand>(),
rce.ActiveCommands.Find<ExamplesAddItemCommand>(),
rce.ActiveCommands.Find<ExamplesRenameItemCommand>(),
rce.ActiveCommands.Find<ExamplesRemoveItemCommand>(),
null, false)
{
  /// <inheritdoc />
  public override BrowsersTray TrayType => BrowsersTray.Examples;

  /// <summary>
  /// The base calls this to get its library; here each site and directory is wrapped as a
  /// StoredTemplateLibrary for the given language spec.
  /// </summary>
  protected override Rhino.Runtime.Code.ILibrary CreateLibrary(IStorageSite site, Uri directory, LanguageSpec languageSpec)
    => new StoredTemplateLibrary(site, directory, languageSpec);
}
