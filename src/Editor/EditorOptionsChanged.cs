/*
 * Parameterless callback signalling that the editor options changed.
 */
namespace RhinoCodeEditor.Editor;

internal delegate void EditorOptionsChangedHandler();
