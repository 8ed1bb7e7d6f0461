/*
 * Builds the code tab's context menu from commands found in the active command set, with
 * separators between groups. Save, revert, close, close-other, options and format always appear.
 * Duplicate, add-to-project, change-directory, copy-path, reveal, rename and delete appear only
 * when the editor is not launched embedded.
 */
using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.Editor.Commands;

using Rhino.Runtime.Code;


namespace RhinoCodeEditor.Editor.Panels.Codes.Menus;

internal class CodeContextMenu : RhinoCodeEditor.Menus.CommandContextMenu
{
  public CodeContextMenu(RCE rce)
  {
    var cmds = rce.ActiveCommands;

    Items.Add(cmds.Find<CodeSaveCommand>());
    Items.Add(cmds.Find<CodeRevertCommand>());
    Items.Add(cmds.Find<CodeCloseCommand>());
    Items.Add(cmds.Find<CodeCloseOtherCommand>());

    // An embedded launch skips every entry that works on files, folders or projects.
    if (!rce.LaunchOptions.Embedded)
    {
      Items.Add(cmds.Find<CodeDuplicateCommand>());
      Items.Add(cmds.Find<ProjectAddCodeCommand>());
      Items.Add(new SeparatorMenuItem());
      Items.Add(cmds.Find<ExplorerChangeDirectoryToActiveCodeCommand>());
      Items.Add(cmds.Find<CopyCodePathCommand>());
      Items.Add(cmds.Find<CodeRevealCommand>());
    }

    Items.Add(new SeparatorMenuItem());
    Items.Add(cmds.Find<CodeOptionsCommand>());
    Items.Add(cmds.Find<FormatCodeCommand>());

    if (!rce.LaunchOptions.Embedded)
    {
      Items.Add(new SeparatorMenuItem());
      Items.Add(cmds.Find<CodeRenameCommand>());
      Items.Add(cmds.Find<CodeDeleteCommand>());
    }
  }
}
