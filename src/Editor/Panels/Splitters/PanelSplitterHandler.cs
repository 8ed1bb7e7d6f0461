/*
 * Parameterless callback for panel splitter events.
 */
namespace RhinoCodeEditor.Editor.Panels.Splitters;

internal delegate void PanelSplitterHandler();
