/*
 * Undoable command action tied to one code, named by that code's Guid.
 */
namespace RhinoCodeEditor.Editor.Commands;

internal interface ICodeCommandAction : ICommandAction
{
    Guid CodeId { get; }
}
