/*
 * Formats the active script with the language's default options, since no FormatOptions are
 * passed. The command stays enabled only where the language reports that it can format.
 */
using System;
using System.Threading.Tasks;

using RhinoCodeEditor.Attributes;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;
using Rhino.UI;

namespace RhinoCodeEditor.Editor.Commands;

#region snippet_regions

//[arkwright start "scriptEditor.Commands.FormatCode"]
[CommandId("editor.formatCode")]
//[arkwright end]

#endregion
internal sealed class FormatCodeCommand : WithCodeCommand
{
  public FormatCodeCommand()
  {
    Title = Localization.LocalizeString("Format", 168);
    Description = Localization.LocalizeString("Format active code", 169);
  }

  /// <summary>
  /// With no active code this does nothing.
  /// </summary>
  public override async Task ExecuteWith(RCE rce)
  {
    var activeCode = rce.ActiveState.ActiveCode;
    if (activeCode is not null)
    {
      // An unsupported language gets its own message. Any other failure is logged with the full
      // exception and shown as a generic error, so nothing escapes to the caller.
      try
      {
        await rce.Codes.Editors.Format(activeCode.Code);
      }
      catch (LanguageFeatureNotSupportedException)
      {
        rce.NotifyError(Localization.LocalizeString("Language does not support formatting", 170));
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error formatting code | {e}");
        rce.NotifyError(Localization.LocalizeString("Error formatting code", 171));
      }
    }
  }

  /// <summary>
  /// Enabled only while editing code, with a script active whose language Support is non-null and
  /// reports CanFormat. A null Support counts as false through the null-coalescing check, and every
  /// other path falls through to false.
  /// </summary>
  public override void UpdateState(RCE rce)
  {
    var state = rce.ActiveState;

    if (state.CurrentState == EditorState.EditingCode)
    {
      var active = state.ActiveCode;
      if (active is not null)
      {
        var support = active.Code.Language.Support;
        if (support?.Capabilities.CanFormat ?? false)
        {
          Enabled = true;
          return;
        }
      }
    }

    Enabled = false;
  }
}
