/*
 * Folds every marked region in the active script through the editors service, and does nothing
 * when no script is active.
 */
using System.Threading.Tasks;

using RhinoCodeEditor.Attributes;

using Rhino.Runtime.Code;
using Rhino.UI;

namespace RhinoCodeEditor.Editor.Commands;

#region snippet_regions

/*[arkwright start "scriptEditor.Commands.FoldAllMarkedRegions"]*/ //disabled

[CommandId("editor.foldAllMarkedRegions")]

/* [arkwright end]*/ //disabled

#endregion
internal sealed class FoldAllMarkedRegionsCommand : WithCodeCommand
{
  /// <summary>
  /// Redeclared with no initializer, so it holds the default OptionsScope value unless a setter
  /// assigns one.
  /// </summary>
  public override OptionsScope OptionsScope { get; protected set; } /*[arkwright hidden]*/

  public FoldAllMarkedRegionsCommand()
  {
    Title = Localization.LocalizeString("Fold All Regions", 601);
    Description = Localization.LocalizeString("Fold all marked regions in the active script", 602);
  }

  public override async Task ExecuteWith(RCE rce)
  {
    var code = rce.ActiveState.ActiveCode?.Code;
    if (code is not null)
    {
      await rce.Codes.Editors.FoldRegions(code);
    }
  }
}
