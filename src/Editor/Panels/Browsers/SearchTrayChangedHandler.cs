/*
 * Callback passing the search tray's criteria when its search term changes.
 */
namespace RhinoCodeEditor.Editor.Panels.Browsers;

internal delegate void SearchTrayTermChangedHandler(SearchTrayCriteria criteria);
