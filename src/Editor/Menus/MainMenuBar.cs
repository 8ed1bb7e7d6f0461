/*
 * Builds the editor window's menu bar from a fixed table in which each menu is a title paired with
 * an ordered list of command ids. The constructor walks the table in order, making one top-level
 * item per menu and filling it, id by id, with a separator for a null or with the item created by
 * the matching active command. Ids with no matching command are dropped, so a menu can show fewer
 * items than its list holds.
 */
using Eto.Forms;

using Rhino.UI;

namespace RhinoCodeEditor.Editor.Menus
{
  /// <summary>
  /// The editor window's menu bar: every menu item is made from one of the editor's commands, so
  /// it follows the command's title, shortcut and enabled state.
  /// </summary>
  internal sealed class MainMenuBar : MenuBar
  {
    /// <summary>
    /// Table order is display order, both for the menus and for their items. The field is static,
    /// so the titles are localized once, when the type is first used, not each time a menu bar is
    /// built.
    /// </summary>
    private static readonly (string Title, string[] Commands)[] s_menus =
    {
      (Localization.LocalizeString("File", 0), new[]
      {
        "editor.newCode", "editor.openCode", "editor.openRecentCode", "editor.clearRecentCodes", null,
        "editor.saveCode", "editor.saveCodeAs", "editor.saveAllCodes", null,
        "editor.renameCode", "editor.duplicateCode", "editor.deleteCode", "editor.revertCode", null,
        "editor.closeCode", "editor.closeOtherCodes", "editor.closeAllCodes", null,
        "editor.closeEditor",
      }),
      (Localization.LocalizeString("Edit", 0), new[]
      {
        "editor.cutSelected", "editor.copySelected", "editor.pasteClipboard", "editor.selectAll", null,
        "editor.findReplace", "editor.findNext", "editor.replaceNext", "editor.replaceAll", "editor.gotoCodeLine", null,
        "editor.formatCode", "editor.convertIndentToSpaces", "editor.convertIndentToTabs", null,
        "editor.transformSelectedToLower", "editor.transformSelectedToUpper", "editor.transformSelectedToTitle", "editor.transformSelectedToCamel", "editor.transformSelectedToSnake", null,
        "editor.foldAllMarkedRegions", "editor.unfoldAllMarkedRegions", "editor.unfoldAllLevels",
      }),
      (Localization.LocalizeString("View", 0), new[]
      {
        "editor.openCommandPrompt", "editor.openFilePrompt", null,
        "editor.toggleBrowser", "editor.toggleExplorerTray", "editor.toggleProjectTray", "editor.toggleSearchTray",
        "editor.toggleTemplatesTray", "editor.toggleExamplesTray", "editor.toggleHelpTray", null,
        "editor.toggleConsole", "editor.toggleTerminalTray", "editor.toggleDiagnosticsTray", "editor.toggleBreakpointsTray",
        "editor.toggleVariablesTray", "editor.toggleVariableWatchTray", "editor.toggleCallStackTray", "editor.toggleHelpCardTray", null,
        "editor.toggleDashboard", "editor.toggleCompactDashboard", "editor.toggleCompactScriptTabs",
        "editor.toggleCompactBrowser", "editor.toggleCompactConsole", null,
        "editor.toggleLineNumbers", "editor.toggleMinimap", "editor.toggleWhitespaces",
      }),
      (Localization.LocalizeString("Run", 0), new[]
      {
        "editor.runCode", "editor.debugCode", "editor.stop", null,
        "editor.continue", "editor.stepOver", "editor.stepInto", "editor.stepOut", "editor.disconnect", null,
        "editor.toggleBreakpoints", "editor.clearBreakpoints", "editor.togglePauseOnExceptionPolicy", null,
        "editor.expireCodeCache", "editor.clearTerminal",
      }),
      (Localization.LocalizeString("Project", 0), new[]
      {
        "editor.projectCreate", "editor.projectOpen", "editor.projectSave", "editor.projectSaveAs", "editor.projectClose", null,
        "editor.projectEdit", "editor.projectAddItem", "editor.projectAddCode", "editor.projectAddLibrary", "editor.projectAddResource", null,
        "editor.projectPublish",
      }),
      (Localization.LocalizeString("Tools", 0), new[]
      {
        "editor.editorOptions", "editor.languageOptions", null,
        "editor.addPackage", "editor.openPythonShell", "editor.reloadCPythonEngine", "editor.reloadIronPythonEngine", null,
        "editor.setRhinoCodeRootPath", "editor.resetRhinoCodeRootPath",
      }),
      (Localization.LocalizeString("Help", 0), new[]
      {
        "editor.openRhinoCodeLogs",
      }),
    };

    /// <summary>
    /// Commands are looked up only here, so a command that rce.ActiveCommands cannot find at this
    /// point gets no item in this bar, even if it can be found later.
    /// </summary>
    public MainMenuBar(RCE rce)
    {
      foreach (var (title, ids) in s_menus)
      {
        var menu = new ButtonMenuItem { Text = title };
        foreach (var id in ids)
        {
          // A null adds a separator, and an id that Find does not resolve is skipped with no
          // placeholder. For example, if editor.openPythonShell is not found, Tools lists
          // editor.addPackage followed directly by editor.reloadCPythonEngine.
          if (id is null)
            menu.Items.AddSeparator();
          else if (rce.ActiveCommands.Find(id) is { } command)
            menu.Items.Add(command.CreateMenuItem());
        }
        // The menu is added even when none of its ids resolve, so Help appears empty if
        // editor.openRhinoCodeLogs is not found.
        Items.Add(menu);
      }
    }
  }
}
