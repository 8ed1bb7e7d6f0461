/*
 * Menu controller exposing its menu item and refreshing it for a given theme.
 */
using Eto.Forms;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Editor;

internal interface IControlMenu
{
    ButtonMenuItem MenuItem { get; }

    void Refresh(Theme theme);
}
