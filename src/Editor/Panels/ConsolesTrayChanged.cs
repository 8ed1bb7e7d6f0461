/*
 * Callback carrying a ConsoleTray value for a change of console tab.
 */
namespace RhinoCodeEditor.Editor.Panels;

internal delegate void ConsolesTrayChanged(ConsoleTray tray);
