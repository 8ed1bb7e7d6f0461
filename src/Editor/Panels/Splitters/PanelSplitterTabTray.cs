/*
 * Names which of a splitter's two panels, first or second, is meant.
 */
namespace RhinoCodeEditor.Editor.Panels.Splitters;

internal enum PanelSplitterTabTray
{
    Panel1,
    Panel2
}
