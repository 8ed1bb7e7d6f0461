/*
 * Base for panels that hold a tab tray, exposing it through IPanelSplitterTabTray as a plain
 * TabTray.
 */
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Editor.Controls;

namespace RhinoCodeEditor.Editor.Panels.Splitters
{
  internal abstract class BasePanelSplitterTabTray<TTabTray> : BaseRCEPanel, IPanelSplitterTabTray
    where TTabTray : TabTray
  {
    public abstract TTabTray TrayBar { get; }

    TabTray IPanelSplitterTabTray.TabTrayBar => TrayBar;
  }
}
