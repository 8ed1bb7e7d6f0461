/*
 * The two changes a ControlStackItem reports, collapse and focus toggles, and the delegate
 * carrying both.
 */
namespace RhinoCodeEditor.Controls;

internal enum ControlStackItemChange
{
    ToggleCollapse,
    ToggleFocus
}

internal delegate void ControlStackItemEvent(ControlStackItem item, ControlStackItemChange change);
