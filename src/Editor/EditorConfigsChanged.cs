/*
 * Parameterless callback signalling that the editor configs changed.
 */
namespace RhinoCodeEditor.Editor;

internal delegate void EditorConfigsChangedHandler();
