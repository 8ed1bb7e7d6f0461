/*
 * Editor hosted in a web view that can switch its developer mode.
 */
namespace RhinoCodeEditor.Editor;

internal interface IWebViewEditor
{
    void ToggleDevMode();
}
