/*
 * A command for one language entry in the new-script picker. The constructor resolves the language
 * to build a localized title, a description and a theme icon. Execution resolves the language
 * again and adds a fresh empty code to the active state.
 */
using System;
using System.Threading.Tasks;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;
using RhinoCodeEditor.Extensions;
using RhinoCodeEditor.Themes;
using static Rhino.UI.Localization;

namespace RhinoCodeEditor.Editor.Commands
{
  sealed class CodeNewOfLanguageCommand : BaseCodeOfLangInitCommand
  {
    public CodeNewOfLanguageCommand(LanguageSpec langSpec) : base(langSpec)
    {
      ILanguage language = QueryLanguage();
      if (language is not null)
      {
        string title = language.Id.GetTitle();
        Title = string.Format(LocalizeString("New {0}", 633), title);
        Description = string.Format(
          LocalizeString("Create new empty {0} script", 255),
          title);
      }
      else
      {
        // Fallback when the language does not resolve: the spec itself appears in the title and
        // description.
        Title = string.Format(LocalizeString("New Script ({0})", 634), langSpec);
        Description = string.Format(LocalizeString("script", 635), langSpec);
      }

      IconId = ThemeRegistry.ActiveTheme.GetIconId(langSpec);
    }

    /// <inheritdoc />
    public override Task ExecuteWith(RCE rce)
    {
      // The language is looked up again at run time; if it no longer resolves, the user gets a
      // not-found error instead of a new script.
      ILanguage language = QueryLanguage();
      if (language is not null)
      {
        try
        {
          rce.ActiveState.AddCode(language.CreateCode(), AddOptions.Default);
        }
        catch (Exception e)
        {
          RhinoCode.Logger.Error($"Error creating new code of \"{language.Id}\" | {e}");
          rce.NotifyError(LocalizeString("Error creating new code ", 256));
        }
      }
      else
      {
        rce.NotifyError(string.Format(LocalizeString(
          "Can not find language \"{0}\"", 636), LanguageSpec));
      }

      return Task.CompletedTask;
    }
  }
}
