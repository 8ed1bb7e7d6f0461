/*
 * Reformats a script so its indentation uses spaces, and reports failures to the user instead of
 * throwing. The target is the code given by the command's arguments when they are set, otherwise
 * the active code. The editors' Format call does the work with IndentWithSpaces set to true.
 */
using System;
using System.Threading.Tasks;

using RhinoCodeEditor.Attributes;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;
using Rhino.UI;

namespace RhinoCodeEditor.Editor.Commands;

#region snippet_regions

//[arkwright start "scriptEditor.Commands.ConvertIndentationToSpaces"]
[CommandId("editor.convertIndentToSpaces")]
//[arkwright end]

#endregion
internal sealed class ConvertIndentationToSpacesCommand : WithCodeCommand, ICommandWithArgs<CodeIdArgs>
{
  #region ICommandWithArgs

  CodeIdArgs? ICommandWithArgs<CodeIdArgs>.Arguments { get; set; }

  /// <summary>
  /// Wraps the parameterless Execute in an ArgsProvider scope built from this command and args;
  /// ExecuteWith reads Arguments to choose its target by id.
  /// </summary>
  public void Execute(CodeIdArgs args)
  {
    using (new ArgsProvider<CodeIdArgs>(this, args))
    {
      Execute();
    }
  }

  #endregion

  public ConvertIndentationToSpacesCommand()
  {
    Title = Localization.LocalizeString("Convert Indentation to Spaces", 156);
    Description = Localization.LocalizeString("Convert indentation to spaces", 157);
  }

  public override async Task ExecuteWith(RCE rce)
  {
    Code? code;

    if (((ICommandWithArgs<CodeIdArgs>)this).Arguments is { } args)
    {
      code = rce.ActiveState.FindCode(args.TargetCodeId)?.Code;
    }
    else
    {
      code = rce.ActiveState.ActiveCode?.Code;
    }

    // A missing target, whether the id matched nothing or no code is active, ends the command
    // quietly with no notification.
    if (code is null)
    {
      return;
    }

    try
    {
      await rce.Codes.Editors.Format(code, new FormatOptions
      {
        IndentWithSpaces = true
      });
    }
    catch (LanguageFeatureNotSupportedException)
    {
      rce.NotifyError(Localization.LocalizeString("Language does not support formatting", 162));
    }
    catch (Exception e)
    {
      RhinoCode.Logger.Error($"Error formatting code | {e}");
      rce.NotifyError(Localization.LocalizeString("Error formatting script", 163));
    }
  }
}
