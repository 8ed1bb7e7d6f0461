/*
 * Undoable editor action with an identity. Undo and Redo run asynchronously against the RCE
 * instance.
 */
namespace RhinoCodeEditor.Editor.Commands;

internal interface ICommandAction
{
    ActionIdentity Id { get; }
    Task Undo(RCE rce);
    Task Redo(RCE rce);
}
