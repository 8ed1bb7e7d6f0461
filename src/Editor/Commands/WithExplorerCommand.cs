/*
 * Base for explorer commands that add, rename and remove scripts and folder paths in a mutable
 * storage library. The static helpers show a dialog or confirmation, return quietly on cancel,
 * then call the library's Add, Move or Remove and notify the user on failure. Commands read their
 * target library and path or code from typed command arguments through the TryGet helpers.
 * ExplorerAddMenu builds a language menu whose items call AddCode. UpdateState enables the command
 * in every state except restoring, playing, debugging and profiling.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Eto.Forms;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Registry;

using RhinoCodeEditor.Menus;
using RhinoCodeEditor.Extensions;
using RhinoCodeEditor.Editor.Dialogs;

namespace RhinoCodeEditor.Editor.Commands
{
  abstract class WithExplorerCommand : WithEditorReadyCommand
  {
    /// <summary>
    /// Shows the add dialog with templates matching lang. Once Add succeeds, addAction receives the
    /// same script object, so the callback sees the final text and URI.
    /// </summary>
    public static void AddCode(RCE rce, IStorageSiteMutableLibrary storedLib, ILibraryPath path, ILanguage lang, Action<EditScriptDialog.ScriptData> addAction, IEnumerable<Template> templates = null)
    {
      // With a null template list, templateScripts stays null and the dialog gets no templates.
      var templateScripts = templates?.Where(c => c.LanguageSpec.Matches(lang.Id)).Select(c => new TemplateScript(c)).ToArray();

      var dialog = new EditScriptDialog(rce, lang, storedLib, path, templateScripts)
      {
        Title = string.Format(Rhino.UI.Localization.LocalizeString("Add New {0}", 58), lang.Id.GetTitle()),
        AllowRelativePath = true
      };

      dialog.ShowModal();
      if (dialog.Canceled)
        return;

      try
      {
        // A script left empty gets the language's default new-code text, so the stored file is
        // never blank.
        if (!dialog.Script.HasText())
          dialog.Script.Text = lang.CreateCode().Text;

        storedLib.Add(dialog.Script);

        addAction(dialog.Script);
      }
      catch (Exception ex)
      {
        // Filling, adding and the callback share this handler; if Add throws, addAction is skipped
        // and only a generic message reaches the user.
        RhinoCode.Logger.Error($"Error adding code | {ex}");
        rce.NotifyError(Rhino.UI.Localization.LocalizeString("Error adding script", 59));
      }
    }

    /// <summary>
    /// Renames by moving the path's URI to the one picked in the dialog; a false result from Move
    /// is reported.
    /// </summary>
    public static void RenamePath(RCE rce, IStorageSiteMutableLibrary storedLib, ILibraryPath path)
    {
      var dialog = new EditPathDialog(rce, storedLib, path)
      {
        Title = string.Format(Rhino.UI.Localization.LocalizeString("Rename {0}", 316), path.Uri.GetEndpointTitle())
      };

      dialog.ShowModal();
      if (dialog.Canceled)
        return;

      if (!storedLib.Move(path.Uri, dialog.Uri))
        rce.NotifyError(Rhino.UI.Localization.LocalizeString("Error renaming path", 317));
    }

    public static void RemovePath(RCE rce, IStorageSiteMutableLibrary storedLib, ILibraryPath path)
    {
      // Any answer other than Yes, including closing the prompt, cancels the deletion.
      var answer = rce.PromptQuestion(string.Format(Rhino.UI.Localization.LocalizeString("Are you sure you want to delete \"{0}\"?", 318), path.Uri), MessageBoxType.Question);
      if (answer != DialogResult.Yes)
        return;

      if (!storedLib.Remove(path.Uri))
        rce.NotifyError(Rhino.UI.Localization.LocalizeString("Error removing path", 319));
    }

    /// <summary>
    /// The dialog needs the latest language for the code, so without one the method returns
    /// silently. AllowRelativePath is false here, unlike in AddCode.
    /// </summary>
    public static void RenameItem(RCE rce, IStorageSiteMutableLibrary storedLib, ICode code)
    {
      var lang = RhinoCode.Languages.QueryLatest(code);
      if (lang == null)
        return;

      var dialog = new EditScriptDialog(rce, lang, storedLib, code, null)
      {
        Title = string.Format(Rhino.UI.Localization.LocalizeString("Rename {0}", 60), code.Title),
        AllowRelativePath = false
      };

      dialog.ShowModal();
      if (dialog.Canceled)
        return;

      if (!storedLib.Move(code.Uri, dialog.Script.Uri))
        rce.NotifyError(Rhino.UI.Localization.LocalizeString("Error renaming script", 61));
    }

    public static void RemoveItem(RCE rce, IStorageSiteMutableLibrary storedLib, ICode code)
    {
      // A null library leaves nothing to remove from, so the method returns before prompting.
      if (storedLib is null)
        return;

      var answer = rce.PromptQuestion(string.Format(Rhino.UI.Localization.LocalizeString("Are you sure you want to delete \"{0}\"?", 62), code.Title), MessageBoxType.Question);
      if (answer != DialogResult.Yes)
        return;

      if (!storedLib.Remove(code.Uri))
        rce.NotifyError(Rhino.UI.Localization.LocalizeString("Error removing script", 63));
    }

    /// <summary>
    /// Broader than the editor-ready rule: Initializing and Idling fall to default and enable the
    /// command, so only the five busy states disable it.
    /// </summary>
    public override void UpdateState(RCE rce)
    {
      switch (rce.ActiveState.CurrentState)
      {
        case EditorState.RestoringCode:
        case EditorState.PlayingCode:
        case EditorState.PlayingForeverCode:
        case EditorState.DebuggingCode:
        case EditorState.ProfilingCode:
          Enabled = false;
          break;

        default:
          Enabled = true;
          break;
      }
    }

    protected static Uri GetAbsoluteUri(ILibrary library, ILibraryPath path)
    {
      var uri = path.Uri;
      if (!uri.IsAbsoluteUri)
      {
        uri = new Uri(library.Base, uri);
      }
      return uri;
    }

    /// <summary>
    /// Succeeds only when this command takes ExplorerPathCommandArgs and its Arguments are set; on
    /// false both outputs are null.
    /// </summary>
    protected bool TryGetLibraryPathFromArgs(out IStorageSiteMutableLibrary storedLib, out ILibraryPath path)
    {
      storedLib = null;
      path = null;

      if (this is ICommandWithArgs<ExplorerPathCommandArgs> command)
      {
        var args = command.Arguments;
        if (args != null)
        {
          storedLib = args.Value.StoredLibrary;
          path = args.Value.Path;
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Same pattern as TryGetLibraryPathFromArgs, for ExplorerItemCommandArgs carrying a code item.
    /// </summary>
    protected bool TryGetLibraryCodeFromArgs(out IStorageSiteMutableLibrary storedLib, out ICode code)
    {
      storedLib = null;
      code = null;

      if (this is ICommandWithArgs<ExplorerItemCommandArgs> command)
      {
        var args = command.Arguments;
        if (args != null)
        {
          storedLib = args.Value.StoredLibrary;
          code = args.Value.Code;
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Lists the editable languages that pass the library's language spec. Choosing one runs
    /// AddCode for that language with the same library, path, callback and templates, and the theme
    /// is applied after the items are built.
    /// </summary>
    protected sealed class ExplorerAddMenu : CommandContextMenu
    {
      public ExplorerAddMenu(RCE rce, IStorageSiteMutableLibrary storedLib, ILibraryPath path, Action<EditScriptDialog.ScriptData> addAction, IEnumerable<Template> templates = null)
      {
        BuildLanguageMenu(this, RCE.EditableLanguages.WherePasses(storedLib.LanguageSpec), language =>
        {
          AddCode(rce, storedLib, path, language, addAction, templates);
        }, "{0}");

        UpdateTheme();
      }
    }
  }
}
