/*
 * Callback passing the ids of an editor group and its workspace.
 */
namespace RhinoCodeEditor.Editor;

internal delegate void EditorGroupExecuteHandler(Guid groupId, Guid workspaceId);
