/*
 * Builds a picker of ways to start a new script. It offers one entry per editable language, one
 * per script template with no group, and one per queried template grouped under the template
 * browser's title. All entries are sorted by language spec and passed to the dynamic command
 * prompt, which is awaited.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Extensions;
using static Rhino.UI.Localization;

namespace RhinoCodeEditor.Editor.Commands
{
  [CommandId("editor.newCode", Keys.N, true, true)]
  sealed class CodeNewCommand : WithEditorReadyNotEmbeddedCommand
  {
    public CodeNewCommand()
    {
      Title = LocalizeString("New", 445);
      Description = LocalizeString("Edit new script", 251);
    }

    sealed class LanguageSpecComparer : IComparer<LanguageSpec>
    {
      /// <summary>
      /// Specs in the same family compare by version. Otherwise a python x ranks greater and any
      /// other x ranks less, so python entries sort ahead under the descending order.
      /// </summary>
      public int Compare(LanguageSpec x, LanguageSpec y)
      {
        if (x.Taxon.Family == y.Taxon.Family)
          return x.Version.CompareTo(y.Version);
        if (x.Taxon.Family == "python")
          return 1;
        return -1;
      }
    }

    public override async Task ExecuteWith(RCE rce)
    {
      // Enumerate built-in languages
      IEnumerable<BaseCodeOfLangInitCommand> languageCommands =
        RCE.EditableLanguages.Select(l => new CodeNewOfLanguageCommand(l.Id));

      // Enumerate templates
      var commands = languageCommands
        .Concat<BaseCodeOfLangInitCommand>(rce.Browser.Templates.ScriptTemplates
          .Select(t => new CodeNewOfTemplateCommand(t, string.Empty, GetTemplateDescription(t))))
        .Concat<BaseCodeOfLangInitCommand>(rce.Browser.Templates.QueryTemplates()
          .Select(t => new CodeNewOfTemplateCommand(t, rce.Browser.Templates.Title,
            GetTemplateDescription(t))));

      var comparer = new LanguageSpecComparer();
      // Descending order puts higher-ranked specs first, for example python before other families
      // and version 3 before version 2 within one family.
      IOrderedEnumerable<BaseCodeOfLangInitCommand> commandsByOrder =
        commands.OrderByDescending(i => i.LanguageSpec, comparer);
      await rce.PromptPickDynamicCommandAsync(commandsByOrder);
    }

    /// <summary>
    /// Uses the title of the latest matching language when one resolves; otherwise the raw language
    /// spec is printed into the fallback text.
    /// </summary>
    static string GetTemplateDescription(Template template)
    {
      ILanguage language = Rhino.Runtime.Code.RhinoCode.Languages.QueryLatest(template.LanguageSpec);
      if (language is not null)
      {
        string title = language.Id.GetTitle();
        return string.Format(LocalizeString("Create new {0} script from template", 631), title);
      }

      return string.Format(LocalizeString("Create new script from template ({0})", 632), template.LanguageSpec);
    }
  }
}
