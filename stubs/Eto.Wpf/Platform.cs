// Stand-in for Eto's WPF platform: a headless Eto.Platform whose handlers keep their state (see
// HeadlessHandler and Handlers.cs), with one UI thread (UiLoop) and a text console (HeadlessConsole).
using System.Reflection;
using Eto.Drawing;
using Eto.Forms;
using Eto.Wpf.Forms;
using Eto.Wpf.Forms.Controls;

namespace Eto.Wpf;

public class Platform : Eto.Platform
{
    // Most specific first: the first entry whose interface the handler interface derives from wins.
    static readonly (Type Interface, Type Handler)[] handlerTypes =
    [
        (typeof(Application.IHandler), typeof(ApplicationHandler)),
        (typeof(Window.IHandler), typeof(WindowHandler)),
        (typeof(UITimer.IHandler), typeof(UITimerHandler)),
        (typeof(TabControl.IHandler), typeof(TabControlHandler)),
        (typeof(Grid.IHandler), typeof(GridHandler)),
        (typeof(ListControl.IHandler), typeof(ListControlHandler)),
        (typeof(ContextMenu.IHandler), typeof(ContextMenuHandler)),
        (typeof(Scrollable.IHandler), typeof(ScrollableHandler)),
        (typeof(WebView.IHandler), typeof(WebViewHandler)),
        (typeof(IDataObject), typeof(DataObjectHandler)),
        (typeof(MessageBox.IHandler), typeof(MessageBoxHandler)),
        (typeof(CommonDialog.IHandler), typeof(CommonDialogHandler)),
        (typeof(Screen.IScreensHandler), typeof(ScreensHandler)),
        (typeof(Screen.IHandler), typeof(ScreenHandler)),
        (typeof(Font.IHandler), typeof(FontHandler)),
        (typeof(FontFamily.IHandler), typeof(FontFamilyHandler)),
        (typeof(Graphics.IHandler), typeof(GraphicsHandler)),
        (typeof(FormattedText.IHandler), typeof(FormattedTextHandler)),
        (typeof(Bitmap.IHandler), typeof(BitmapHandler)),
        (typeof(Icon.IHandler), typeof(IconHandler)),
        (typeof(IconFrame.IHandler), typeof(IconFrameHandler)),
    ];

    /// <summary>The open windows (forms and dialogs), in the order they were shown or brought to front.</summary>
    public static List<Window> OpenWindows { get; } = new();

    /// <summary>The context menus shown and not yet closed.</summary>
    public static List<ContextMenu> OpenPopups { get; } = new();

    public override string ID => "Wpf";

    public override bool IsDesktop => true;

    public override bool IsWpf => true;

    public Platform()
    {
        foreach (var type in typeof(Widget).Assembly.GetTypes())
        {
            if (type.IsInterface && type.IsNested && !type.IsGenericType && type.Name.StartsWith('I') && type.Name.EndsWith("Handler"))
            {
                var iface = type;
                Add(iface, () => CreateHandler(iface));
            }
        }
    }

    /// <summary>Creates the headless handler for an Eto handler interface.</summary>
    public static object CreateHandler(Type handlerInterface)
    {
        var proxyType = handlerTypes.FirstOrDefault(h => h.Interface.IsAssignableFrom(handlerInterface)).Handler ?? typeof(HeadlessHandler);
        var handler = (HeadlessHandler)DispatchProxy.Create(handlerInterface, proxyType);
        handler.Interface = handlerInterface;
        return handler;
    }
}
