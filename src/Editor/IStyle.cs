/*
 * Workspace-bound style object holding the window and control board. IStyleChange flags their
 * replacement, along with theme changes raised through TriggerThemeChange.
 */
using System.ComponentModel;
namespace RhinoCodeEditor.Editor;

internal interface IStyle : IWorkspaceProperty<StyleScope, IStyleChange>, IProperty<StyleScope, IStyleChange>, INotifyPropertyChanged, IDisposable
{
    WorkspaceEditorWindow Window { get; set; }
    IControlBoard ControlBoard { get; set; }

    void TriggerThemeChange();
}
