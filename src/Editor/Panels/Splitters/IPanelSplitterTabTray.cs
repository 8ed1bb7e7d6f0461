/*
 * Exposes the TabTray bar that a splitter panel shows.
 */
using RhinoCodeEditor.Controls;

namespace RhinoCodeEditor.Editor.Panels.Splitters;

internal interface IPanelSplitterTabTray
{
    TabTray TabTrayBar { get; }
}
