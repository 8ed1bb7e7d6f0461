/*
 * Opens a script the user chooses: it awaits a storage site that can open files, loads code from
 * it and opens the result, logging and reporting any failure.
 */
using System;
using System.Threading.Tasks;
using Eto.Forms;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.Attributes;
using static Rhino.UI.Localization;

namespace RhinoCodeEditor.Editor.Commands
{
  [CommandId("editor.openCode", Keys.O, true, true)]
  sealed class CodeOpenCommand : WithEditorReadyNotEmbeddedCommand
  {
    public CodeOpenCommand()
    {
      Title = LocalizeString("Open", 260);
      Description = LocalizeString("Open Script", 261);
    }

    public override async Task ExecuteWith(RCE rce)
    {
      IStorageSite site = await rce.SelectStorageSiteWhereCanOpenAsync<Eto.Forms.Form>();
      // Nothing happens if the site selection returns null or loading does not succeed.
      if (site is not null && TryLoadCode(rce, site, out var file))
      {
        try
        {
          OpenItem(rce, file);
        }
        catch (Exception e)
        {
          Rhino.Runtime.Code.RhinoCode.Logger.Error($"Error opening code | {e}");
          rce.NotifyError(LocalizeString("Error opening script", 363));
        }
      }
    }
  }
}
