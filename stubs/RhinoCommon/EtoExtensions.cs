// Stand-in for the host's UI library (Rhino.UI): the host's window look is not rebuilt, so
// applying it leaves the window as it is.
namespace Rhino.UI;

public static class EtoExtensions
{
    public static void UseRhinoStyle(this Eto.Forms.Window window)
    {
    }
}
