/*
 * Shows code text in one full-width Monaco control whose language, theme, font and background
 * follow the given code and editor theme. UpdateTheme stores the background color from the active
 * theme registry, and ResetBackground applies it again after each preview, each theme change and
 * editor initialization.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editing;

using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Themes;

using System;

namespace RhinoCodeEditor.Editor.Panels.Codes.Previews;

internal sealed class CodePreview : BaseTableLayout
{
  private Eto.Drawing.Color? _bgColor;
  private readonly Ed.Eto.Ed _monaco = new("text", "", true, 4, false, null, null, true, true, false, "", true);

  public CodePreview()
  {
    Padding = Eto.Drawing.Padding.Empty;
    Spacing = Eto.Drawing.Size.Empty;
    Rows.Add(new Eto.Forms.TableRow
    {
      Cells =
      {
        new Eto.Forms.TableCell
        {
          ScaleWidth = true,
          Control = _monaco
        }
      }
    });
    // Applies the stored background again once the control reports it is initialized.
    _monaco.EditorInitialized += (s, e) => ResetBackground();
  }

  public void Preview(ICode code)
  {
    _monaco.SetTextAsync(code.Text);
    // The language comes from the family of the code's language taxon.
    _monaco.LanguageId = code.LanguageSpec.Taxon.Family;
    ResetBackground();
  }

  public void UpdateTheme(EditorTheme theme)
  {
    _monaco.Theme = theme.Appearance is Appearance.Dark ?
      Ed.Eto.BuiltInTheme.Dark : Ed.Eto.BuiltInTheme.Light;

    if (theme.Font is Font f)
    {
      _monaco.FontFamily = f.Family;
      _monaco.FontSize = Convert.ToInt16(f.Size);
    }

    _bgColor = ThemeRegistry.ActiveTheme.PreviewTabEditorBackgroundColor;
    ResetBackground();
  }

  private void ResetBackground()
  {
    // Nothing happens until UpdateTheme has stored a color; the theme background is reset before
    // the new hex color is set.
    if (_bgColor is Eto.Drawing.Color bgColor)
    {
      _monaco.ResetThemeBackgroundColorAsync();
      _monaco.SetThemeBackgroundColorAsync(bgColor.ToHex(false));
    }
  }
}
