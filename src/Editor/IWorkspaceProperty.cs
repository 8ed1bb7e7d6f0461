namespace RhinoCodeEditor.Editor;

/// <summary>
/// Workspace stays null until one is released for this editor instance; check it before use.
/// </summary>
internal interface IWorkspaceProperty<TScope, TChange> : IProperty<TScope, TChange> where TScope : Enum where TChange : IPropertyChange<TScope>
{
    /// <summary>
    /// Gets the currently active workspace in <see cref="RhinoCodeEditor.RCE"/>.
    /// This instance is available as soon as a <see cref="Rhino.Runtime.Code.Workspace"/> has
    /// been released for this <see cref="RhinoCodeEditor.RCE"/> instance.
    /// </summary>
    Workspace? Workspace { get; }

    /// <summary>
    /// Closes the active <see cref="Workspace"/>.
    /// </summary>
    void CloseWorkspace();
}
