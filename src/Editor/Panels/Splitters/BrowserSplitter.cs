using Eto.Forms;

namespace RhinoCodeEditor.Editor.Panels.Splitters;

/// <summary>
/// Splits the browser (left, the collapsible side) from the console splitter.
/// </summary>
internal sealed class BrowserSplitter : PanelSplitter<BrowserPanel.BrowsersTabTray>
{
    public BrowserSplitter(BrowserPanel browser, ConsoleSplitter consoleSplitter)
        : base(PanelSplitterTabTray.Panel1, browser, consoleSplitter, Theme.MinBrowserWidth, Theme.MinCodeEditorWidth)
    {
        Orientation = Orientation.Horizontal;
    }
}
