/*
 * Hands out a MonacoEditContext for a Code when the requested control type can hold an Ed.Eto.Ed.
 * CanEdit and Edit use the same assignability test, so they always agree.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editing;

using System;

namespace RhinoCodeEditor.Editor.Panels.Codes.Editors;

internal sealed class MonacoEditor : Rhino.Runtime.Code.Editing.CodeEditor<Code>
{
  public override EditorIdentity Id { get; } = new("Monaco", "teltera.vscodemonaco.eto");

  public override bool CanEdit<TControl>() =>
    typeof(TControl).IsAssignableFrom(typeof(Ed.Eto.Ed));

  public override ICodeEditContext? Edit<TControl>(Code code, EditorOptions options, EditorTheme theme)
  {
    // A null code throws before the control type is checked.
    _ = code ?? throw new ArgumentNullException(nameof(code));

    if (typeof(TControl).IsAssignableFrom(typeof(Ed.Eto.Ed)))
    {
      return new MonacoEditContext(
        Id,
        code,
        options,
        theme);
    }
    // Other control types get null instead of an exception.
    return null;
  }
}
