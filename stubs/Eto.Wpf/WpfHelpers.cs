// Stand-in for Eto.Wpf's WpfHelpers (namespace Eto.Forms, assembly Eto.Wpf): ToNative() gives a plain
// System.Windows stand-in object per control, kept for the control's life.
namespace Eto.Forms;

public static class WpfHelpers
{
    static readonly object NativeKey = new();

    public static System.Windows.FrameworkElement ToNative(this Control control, bool attach = false)
    {
        if (control == null)
            return null;
        return control.Properties.Create<System.Windows.FrameworkElement>(NativeKey, () => control switch
        {
            Window => new System.Windows.Window(),
            Grid => new System.Windows.Controls.DataGrid(),
            TextBox or TextArea => new System.Windows.Controls.TextBox(),
            _ => new System.Windows.Controls.Control(),
        });
    }

    public static System.Windows.Window ToNative(this Window window, bool attach = false) =>
        (System.Windows.Window)ToNative((Control)window, attach);
}
