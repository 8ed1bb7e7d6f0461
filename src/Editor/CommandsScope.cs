namespace RhinoCodeEditor.Editor;

/// <summary>
/// Represents the scope of commands.
/// </summary>
[Flags]
internal enum CommandsScope : ulong
{
    /// <summary>
    /// Any covers the low eight bits, 0xFF.
    /// </summary>
    None = 0,
    Any = 0xFF,
    Editor = Any,
}
