/*
 * Folds the active script to its first level, the function and type definitions by its
 * description, by calling FoldLevel with level 1. Without an active script it does nothing.
 */
using System.Threading.Tasks;

using RhinoCodeEditor.Attributes;

using Rhino.Runtime.Code;
using Rhino.UI;

namespace RhinoCodeEditor.Editor.Commands;

#region snippet_regions

//[arkwright start "scriptEditor.Commands.FoldLevel1"]
/*[arkwright hidden]*/
[CommandId("editor.foldLevel1")]
//[arkwright end]

#endregion
internal sealed class FoldLevel1Command : WithCodeCommand
{
  /// <summary>
  /// Overridden with no initializer, so it holds the OptionsScope default unless something sets it.
  /// </summary>
  public override OptionsScope OptionsScope { get; protected set; }

  public FoldLevel1Command()
  {
    Title = Localization.LocalizeString("Fold Definitions (Level 1)", 661);
    Description = Localization.LocalizeString("Fold script to function and type definitions (Level 1)", 662);
  }

  public override async Task ExecuteWith(RCE rce)
  {
    var code = rce.ActiveState.ActiveCode?.Code;
    if (code is not null)
    {
      await rce.Codes.Editors.FoldLevel(code, 1);
    }
  }
}
