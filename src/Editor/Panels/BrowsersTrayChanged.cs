/*
 * Callback carrying a BrowsersTray value for a change of browser tab.
 */
namespace RhinoCodeEditor.Editor.Panels;

internal delegate void BrowsersTrayChanged(BrowsersTray tray);
