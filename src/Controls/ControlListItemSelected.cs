/*
 * Callback signature that passes the ControlListItem that was selected.
 */
namespace RhinoCodeEditor.Controls;

internal delegate void ControlListItemSelected(ControlListItem item);
