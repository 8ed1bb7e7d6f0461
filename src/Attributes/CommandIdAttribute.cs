/*
 * Marks a command class with its id, shortcut and visibility. BaseCommand's constructor reads it
 * by reflection to fill ID, Shortcut and IsPublicCommand.
 */
using Eto.Forms;
using RhinoCodeEditor.Extensions;

namespace RhinoCodeEditor.Attributes;

[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
internal sealed class CommandIdAttribute(string id, Keys shortcut = Keys.None, bool addAppKey = true, bool isPublic = true,
    bool highlight = false, bool forceId = false, bool namespacePrefix = false, bool useShortcut = true) : Attribute
{
    public string ID { get; } = id;
    public string? IconId { get; }

    /// <summary>
    /// When addAppKey is true and a key is given, the app modifier is OR'ed in, so Keys.S becomes
    /// Keys.S | FormExtensions.Modifier. Keys.None stays None, so a bare modifier is never bound.
    /// </summary>
    public Keys Shortcut { get; } = addAppKey && shortcut != Keys.None ?
        shortcut | FormExtensions.Modifier :
        shortcut;

    public bool IsPublicCommand { get; } = isPublic;

    public bool Highlight { get; } = highlight;

    public bool ForceId { get; } = forceId;

    public bool NamespacePrefix { get; } = namespacePrefix;

    public bool UseShortcut { get; } = useShortcut;
}
