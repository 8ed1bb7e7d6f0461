/*
 * Filter for the language status panel: any entry, only those not ready, or only those waiting.
 */
namespace RhinoCodeEditor.Controls;

internal enum LanguageStatusPanelFilter
{
    Any = 0,
    NotReady = 1,
    Waiting = 2,
}
