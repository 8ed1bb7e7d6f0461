using Eto.Forms;

namespace RhinoCodeEditor.Extensions;

/// <summary>
/// Holds shortcut settings shared by the editor's forms.
/// </summary>
static class FormExtensions
{
    /// <summary>
    /// Global modifier value.
    /// </summary>
    public static Keys Modifier { get; } = Keys.Control;
}
