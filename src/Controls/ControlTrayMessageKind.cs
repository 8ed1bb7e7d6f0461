/*
 * Severity levels for tray messages, valued 0 to 4 from Ok up to Error.
 */
namespace RhinoCodeEditor.Controls;

internal enum ControlTrayMessageKind : int
{
    Ok = 0,
    Information = 1,
    Warning = 2,
    PlatformError = 3,
    Error = 4,
}
