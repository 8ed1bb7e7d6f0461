/*
 * Dashboard controller exposing its panel and refreshing it for a given theme, compact or full.
 */
using Eto.Forms;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Editor;

internal interface IControlDashboard
{
    Panel Panel { get; }

    void Refresh(Theme theme, bool compact);
}
