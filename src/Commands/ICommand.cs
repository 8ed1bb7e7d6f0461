/*
 * Read-only view of a command's id, title, description and icon id, which BaseCommand implements.
 */
namespace RhinoCodeEditor.Commands;

internal interface ICommand
{
    string ID { get; }
    string Title { get; }
    string Description { get; }
    string IconId { get; }
}
