/*
 * Assembles the editor area's context menu from the active command set, in the same groups as
 * CodeContextMenu but with close placed before revert and no close-other entry. Entries that act
 * on files or projects are added only outside an embedded launch.
 */
using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.Editor.Commands;

using Rhino.Runtime.Code;


namespace RhinoCodeEditor.Editor.Panels.Codes.Menus;

internal class EditorContextMenu : RhinoCodeEditor.Menus.CommandContextMenu
{
  public EditorContextMenu(RCE rce)
  {
    var cmds = rce.ActiveCommands;

    Items.Add(cmds.Find<CodeSaveCommand>());
    Items.Add(cmds.Find<CodeCloseCommand>());
    Items.Add(cmds.Find<CodeRevertCommand>());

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

    // Rename and delete sit in their own group after a separator, again only outside an embedded
    // launch.
    if (!rce.LaunchOptions.Embedded)
    {
      Items.Add(new SeparatorMenuItem());
      Items.Add(cmds.Find<CodeRenameCommand>());
      Items.Add(cmds.Find<CodeDeleteCommand>());
      Items.Add(cmds.Find<ProjectAddCodeCommand>());
    }
  }
}
