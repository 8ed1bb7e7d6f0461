/*
 * Opens the search tray with the editor's current selection as the query, keeping the user's other
 * search options.
 */
using System;
using System.Threading.Tasks;

using RhinoCodeEditor.Attributes;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Text;
using Rhino.UI;

namespace RhinoCodeEditor.Editor.Commands;

#region snippet_regions

//[arkwright start "scriptEditor.Commands.FindReplaceText"]
[CommandId("editor.findReplace", Eto.Forms.Keys.F)]
//[arkwright end]

#endregion
internal sealed class FindReplaceTextCommand : WithCodeCommand
{
  public FindReplaceTextCommand()
  {
    Title = Localization.LocalizeString("Search and Replace", 164);
    Description = Localization.LocalizeString("Search for text and replace", 165);
  }

  public override async Task ExecuteWith(RCE rce)
  {
    var code = rce.ActiveState.ActiveCode?.Code;
    if (code is not null)
    {
      var currentSelectedText = await rce.Codes.Editors.GetSelected(code);
      var toggleToRegex = currentSelectedText.TryToRegex(out var regex);

      var current = rce.ActiveState.ActiveSearchCriteria;
      SearchTrayCriteria searchCriteria;

      // The selection becomes a regex only when regex mode is already on and TryToRegex succeeded.
      // Otherwise the raw selected text is the query. In both cases the replacement starts empty,
      // and the case, whole-word and active-script flags carry over.
      if (current.IsRegex && toggleToRegex)
      {
        searchCriteria = new SearchTrayCriteria(
          regex!, string.Empty, current.IsCaseSensitive,
          current.IsWholeWord, current.IsActiveScriptOnly);
      }
      else
      {
        searchCriteria = new SearchTrayCriteria(
          currentSelectedText, string.Empty, current.IsCaseSensitive,
          current.IsWholeWord, current.IsActiveScriptOnly);
      }

      rce.ActiveState.SetSearchCriteria(searchCriteria, true);
    }

    // Runs even with no active code, so the tray still opens and keeps the earlier criteria
    // unchanged.
    rce.ActiveCommands.Find<ToggleSearchTrayCommand>()
      .Execute(new EditorLayoutToggleArgs(true));
  }
}
