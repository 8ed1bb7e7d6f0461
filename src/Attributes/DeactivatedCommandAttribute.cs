/*
 * Marker attribute. When a command class carries it, BaseCommand's constructor sets IsLocked,
 * which disables the command.
 */
namespace RhinoCodeEditor.Attributes;

[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
internal sealed class DeactivatedCommandAttribute() : Attribute
{
}
