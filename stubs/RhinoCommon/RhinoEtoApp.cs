// Stand-in for the host's UI library (Rhino.UI): the host's main window is the first open Eto
// window (there is no host window here).
namespace Rhino.UI;

public static class RhinoEtoApp
{
    public static Eto.Forms.Window MainWindow => Eto.Wpf.HeadlessConsole.Windows.FirstOrDefault();
}
