/*
 * Callback passing the help tray's criteria when its search term changes.
 */
namespace RhinoCodeEditor.Editor.Panels.Browsers;

internal delegate void HelpTrayTermChangedHandler(HelpTrayCriteria criteria);
