/*
 * Callback passing the explorer tray's criteria when its search term changes.
 */
namespace RhinoCodeEditor.Editor.Panels.Browsers;

internal delegate void ExplorerTrayTermChangedHandler(ExplorerTrayCriteria criteria);
