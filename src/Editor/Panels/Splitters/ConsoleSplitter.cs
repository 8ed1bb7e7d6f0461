using Eto.Forms;

namespace RhinoCodeEditor.Editor.Panels.Splitters;

/// <summary>
/// Splits the editing area (top) from the console (bottom, the collapsible side).
/// </summary>
internal sealed class ConsoleSplitter : PanelSplitter<ConsolePanel.ConsolesTabTray>
{
    public ConsoleSplitter(ConsolePanel console)
        : this(console, new Panel())
    { }

    private ConsoleSplitter(ConsolePanel console, Panel editingArea)
        : base(PanelSplitterTabTray.Panel2, console, editingArea, Theme.MinConsoleHeight, Theme.MinCodeEditorHeight)
    {
        Orientation = Orientation.Vertical;
        EditingArea = editingArea;
    }

    /// <summary>
    /// Holds the welcome page or the codes.
    /// </summary>
    public Panel EditingArea { get; }
}
