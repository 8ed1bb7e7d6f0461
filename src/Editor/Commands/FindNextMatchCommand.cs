using System.Threading.Tasks;

using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Editor.Panels.Browsers;

using Rhino.Runtime.Code;
using Rhino.UI;

namespace RhinoCodeEditor.Editor.Commands;

#region snippet_regions

//[arkwright start "scriptEditor.Commands.FindNextMatch"]
[CommandId("editor.findNext", Eto.Forms.Keys.F3, false)]
//[arkwright end]

#endregion
internal sealed class FindNextMatchCommand : WithCodeCommand
{
  public FindNextMatchCommand()
  {
    Title = Localization.LocalizeString("Find Next", 541 /* _strid: 541_demiurge Find Next _enstr: Find Next */);
    Description = Localization.LocalizeString("Find and focus editor on next match", 542 /* _strid: 542_demiurge Find and focus editor on next match _enstr: Find and focus editor on next match */);
  }

  /// <summary>
  /// With an active code the search continues from its cursor position; without one it moves on
  /// from the last match.
  /// </summary>
  public override async Task ExecuteWith(RCE rce)
  {
    var code = rce.ActiveState.ActiveCode?.Code;
    if (code is not null)
    {
      rce.Browser.Search.SelectNext(code.Id, await rce.Codes.Editors.GetPosition(code));
    }
    else
    {
      rce.Browser.Search.SelectNext();
    }
  }
}
//[arkwright end "scriptEditor.Commands.FindNextMatch"]
