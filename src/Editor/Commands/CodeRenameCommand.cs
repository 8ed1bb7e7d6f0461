/*
 * Renames a script file. The target comes from passed arguments or from the active code, and an
 * edit dialog collects the new title. The storage site then moves the file to that name in the
 * same directory, and failures in the move are logged and reported.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Editor.Dialogs;
using static Rhino.UI.Localization;

namespace RhinoCodeEditor.Editor.Commands
{
  [CommandId("editor.renameCode", Keys.None, true, true)]
  sealed class CodeRenameCommand : WithCodeWriteCommand, ICommandWithArgs<CodeArgs>
  {
    CodeArgs? ICommandWithArgs<CodeArgs>.Arguments { get; set; }

    public void Execute(CodeArgs args)
    {
      using (new ArgsProvider<CodeArgs>(this, args))
        base.Execute();
    }

    public CodeRenameCommand()
    {
      Title = LocalizeString("Rename", 275);
      Description = LocalizeString("Rename active script", 276);
    }

    public override Task ExecuteWith(RCE rce)
    {
      ICode? icode = null;
      Uri? storageUri = null;
      IStorageSite? site = null;
      ILanguage? language = null;
      // Argument path: the target must have a URI, otherwise a warning ends the command. The
      // language may stay null if no latest match is found.
      if (((ICommandWithArgs<CodeArgs>)this).Arguments is { } args)
      {
        icode = args.TargetCode;
        language = Rhino.Runtime.Code.RhinoCode.Languages.QueryLatest(icode, false);
        if (icode.Uri is Uri uri)
        {
          storageUri = uri;
          site = Rhino.Runtime.Code.RhinoCode.StorageSites.OfUri(uri).FirstOrDefault();
        }
        else
        {
          rce.NotifyWarning(LocalizeString("Storage uri is invalid", 277));
          return Task.CompletedTask;
        }
      }
      else if (rce.ActiveState.ActiveCode is { Code: var code })
      {
        // Active-code path: read-only storage is refused with a warning before any site lookup.
        if (code.Storage.IsReadOnly)
        {
          rce.NotifyWarning(LocalizeString("Script storage is read-only", 278));
          return Task.CompletedTask;
        }

        icode = code;
        language = code.Language;
        storageUri = code.Storage.Uri;
        site = Rhino.Runtime.Code.RhinoCode.StorageSites.OfUri(storageUri).FirstOrDefault();
      }

      // Also ends the command when neither path supplied a target or no storage site claims the
      // URI.
      if (site is null)
        return Task.CompletedTask;

      EditScriptDialog dialog;
      // The dialog is built with the explorer's library when one exists; otherwise it is built
      // without it.
      if (rce.Browser.Explorer.HasLibrary)
      {
        dialog = new EditScriptDialog(rce, language!, rce.Browser.Explorer.Library, icode!)
        {
          Title = "Rename " + icode.Title,
          AllowRelativePath = false
        };
      }
      else
      {
        dialog = new EditScriptDialog(rce, language!, icode!)
        {
          Title = "Rename " + icode.Title,
          AllowRelativePath = false
        };
      }

      dialog.ShowModal();
      // Closing the dialog as canceled leaves the file untouched.
      if (dialog.Canceled)
        return Task.CompletedTask;

      try
      {
        // The new URI keeps the old directory and uses the dialog title as the file name, so a
        // file in a folder F with title b becomes F plus b.
        Uri newUri = new Uri(Path.Combine(Path.GetDirectoryName(storageUri!.ToPath()), dialog.Script.Title));
        site.Move(storageUri!, newUri);
      }
      catch (Exception e)
      {
        Rhino.Runtime.Code.RhinoCode.Logger.Error($"Error renaming file {storageUri} -> \"{dialog.Script.Title}\" | {e}");
        rce.NotifyError(LocalizeString("Error renaming file", 279));
      }

      return Task.CompletedTask;
    }
  }
}
