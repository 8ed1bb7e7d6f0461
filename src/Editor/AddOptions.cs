namespace RhinoCodeEditor.Editor;

/// <summary>
/// How a code is added to the editor. Default opens it unlocked and editable, after the active
/// code, and lists it in the recent codes.
/// </summary>
internal sealed class AddOptions
{
    public static AddOptions Default => new();

    public bool AddAsLocked { get; set; }

    public bool AddAsReadOnly { get; set; }

    public bool AddAfterActive { get; set; } = true;

    public bool AddToRecent { get; set; } = true;
}
