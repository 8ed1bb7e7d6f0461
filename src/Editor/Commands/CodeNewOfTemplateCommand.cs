/*
 * A command for a template entry in the new-script picker. It creates code from the template and
 * opens it in the editor. For textual languages whose options turn off whitespace indentation, it
 * then converts the new code's indentation to tabs.
 */
using System;
using System.Threading.Tasks;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editing;
using RhinoCodeEditor.Themes;
using static Rhino.UI.Localization;

namespace RhinoCodeEditor.Editor.Commands
{
  sealed class CodeNewOfTemplateCommand : BaseCodeOfLangInitCommand
  {
    public Template Template { get; }

    public CodeNewOfTemplateCommand(Template template, string group, string description) : base(template.LanguageSpec)
    {
      Template = template;
      Title = Template.Title;
      Description = description;
      Group = group;

      IconId = ThemeRegistry.ActiveTheme.GetIconId(template.LanguageSpec);
    }

    /// <inheritdoc />
    public override Task ExecuteWith(RCE rce)
    {
      try
      {
        Code code = Template.CreateCode();
        OpenCode(rce, code);
        if (EditorKind.Textual == code.Language.Capabilities.EditorKind)
        {
          // A missing WhiteSpaceIndent setting counts as true, so tab conversion runs only when
          // the option is explicitly false.
          if (!(rce.ActiveOptions.GetEditorOptions(code.Language.Id).WhiteSpaceIndent ?? true))
          {
            rce.ActiveCommands.Find<ConvertIndentationToTabsCommand>().Execute(new CodeIdArgs(code.Id));
          }
        }
      }
      catch (Exception e)
      {
        // Any failure, in creation, opening or conversion, is logged and reported as a single
        // error.
        RhinoCode.Logger.Error($"Error creating code | {e}");
        rce.NotifyError(LocalizeString("Error creating script", 259));
      }

      return Task.CompletedTask;
    }
  }
}
