// Stand-in for Eto.Wpf's handlers where behaviour matters: application, windows and dialogs, timers,
// tabs, grids and trees, context menus, clipboard, message boxes, file dialogs, screens, fonts,
// bitmaps, icons, graphics and web views. Everything else is HeadlessHandler's property store.
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using Eto.Drawing;
using Eto.Forms;

namespace Eto.Wpf.Forms;

public class ApplicationHandler : HeadlessHandler
{
    protected override object Call(MethodInfo method, string name, object[] args)
    {
        switch (name)
        {
            case "Run":
                SynchronizationContext.SetSynchronizationContext(new UiSynchronizationContext());
                Reflect.Raise(Widget, "OnInitialized", EventArgs.Empty);
                UiLoop.Loop(() => false);
                return null;
            case "Quit":
                var e = new CancelEventArgs();
                Reflect.Raise(Widget, "OnTerminating", e);
                if (!e.Cancel)
                    UiLoop.Quit();
                return null;
            case "Invoke": UiLoop.Invoke((Action)args[0]); return null;
            case "AsyncInvoke": UiLoop.Post((Action)args[0]); return null;
            case "RunIteration": UiLoop.RunIteration(); return null;
            // Opening a file or link only writes a line to the headless console, where Eto.Wpf
            // hands it to the shell to open in the default program or browser.
            case "Open": HeadlessConsole.Write($"[open] {args[0]}"); return null;
            case "get_CommonModifier": return Keys.Control;
            case "get_AlternateModifier": return Keys.Alt;
        }
        return base.Call(method, name, args);
    }
}

public class WindowHandler : HeadlessHandler
{
    bool open, laidOut;
    TaskCompletionSource<bool> closed;

    /// <summary>The window that has the focus: the one last shown or brought up.</summary>
    static Window focused;

    public bool IsOpen => open;

    protected override object Call(MethodInfo method, string name, object[] args)
    {
        switch (name)
        {
            case "Show":
                Open();
                return null;
            case "ShowModal":
                Open();
                UiLoop.Loop(() => !open);
                return null;
            case "ShowModalAsync":
                var task = Open();
                return task;
            case "Close":
                Close();
                return null;
            case "BringToFront" or "Focus":
                if (open)
                {
                    // Brought up, a minimized window is restored.
                    if (Get<WindowState>("WindowState") == WindowState.Minimized)
                        Set("WindowState", WindowState.Normal);
                    Platform.OpenWindows.Remove((Window)Widget);
                    Platform.OpenWindows.Add((Window)Widget);
                    Activate();
                }
                return null;
            case "get_HasFocus":
                return focused == Widget;
            case "get_Screen":
                return Screen.PrimaryScreen;
            case "set_Visible" when open && args[0] is false:
                Set("Visible", false);
                Deactivate();
                return null;
            // The headless window has no frame: its client area is the whole window.
            case "get_ClientSize":
                return Size;
            case "set_ClientSize":
                Set("Size", args[0]);
                return null;
            case "get_Bounds":
                return new Rectangle(Get<Point>("Location"), Size);
            case "set_Bounds":
                var bounds = (Rectangle)args[0];
                Set("Location", bounds.Location);
                Set("Size", bounds.Size);
                return null;
        }
        return base.Call(method, name, args);
    }

    Task Open()
    {
        var window = (Window)Widget;
        if (!open)
        {
            open = true;
            closed = new TaskCompletionSource<bool>();
            Platform.OpenWindows.Add(window);
        }
        Set("Visible", true, false);
        if (!laidOut)
        {
            // The first layout: every control of the window gets its size.
            laidOut = true;
            // A window given only its outer size (a dialog's Size) lays out to that width.
            LayOut(window.Content, window.ClientSize.Width > 0 ? window.ClientSize.Width : window.Size.Width);
        }
        var task = closed.Task;
        Reflect.Raise(window, "TriggerLoadComplete", EventArgs.Empty);
        Reflect.Raise(window, "OnShown", EventArgs.Empty);
        RaiseShown(window.Content);
        Activate();
        return task;
    }

    // A window is not visible until it is shown.
    protected override object DefaultValue(string name, Type type) =>
        name == "Visible" && type == typeof(bool) ? open : base.DefaultValue(name, type);

    /// <summary>Gives the window the focus: the window that had it loses it.</summary>
    void Activate()
    {
        if (focused == Widget)
            return;
        var previous = focused;
        focused = (Window)Widget;
        Reflect.Raise(previous, "OnLostFocus", EventArgs.Empty);
        Reflect.Raise(Widget, "OnGotFocus", EventArgs.Empty);
    }

    /// <summary>A window hidden or closed loses the focus.</summary>
    void Deactivate()
    {
        if (focused != Widget)
            return;
        focused = null;
        Reflect.Raise(Widget, "OnLostFocus", EventArgs.Empty);
    }

    /// <summary>A window shown shows its visible controls: each gets its Shown event.</summary>
    internal static void RaiseShown(Control control)
    {
        if (control is null || !control.Visible)
            return;
        Reflect.Raise(control, "OnShown", EventArgs.Empty);
        if (control is Eto.Forms.Container container)
            foreach (var child in container.Controls.ToList())
                RaiseShown(child);
    }

    /// <summary>A container (not a drawn one) whose width was never set takes the window's width.</summary>
    static void LayOut(Control control, int width)
    {
        if (control is not Eto.Forms.Container container)
            return;
        foreach (var child in container.Controls.ToList())
            LayOut(child, width);
        if (control is not Drawable { Content: null } && control.Handler is HeadlessHandler handler && handler.Size.Width == HeadlessHandler.DefaultSize.Width)
            handler.Set("Size", new Size(width, handler.Size.Height), false);
        Reflect.Raise(control, "OnSizeChanged", EventArgs.Empty);
    }

    /// <summary>Closes the window as its close box would; false when Closing cancelled it.</summary>
    public bool Close()
    {
        if (!open)
            return true;
        var e = new CancelEventArgs();
        Reflect.Raise(Widget, "OnClosing", e);
        if (e.Cancel)
            return false;
        open = false;
        Platform.OpenWindows.Remove((Window)Widget);
        Set("Visible", false, false);
        Deactivate();
        Reflect.Raise(Widget, "OnClosed", EventArgs.Empty);
        closed.TrySetResult(true);
        return true;
    }
}

/// <summary>Web views: a page set by its URL loads (the loaded events follow); scripts give no value.</summary>
public class WebViewHandler : HeadlessHandler
{
    protected override object Call(MethodInfo method, string name, object[] args)
    {
        switch (name)
        {
            case "set_Url":
                var uri = (Uri)args[0];
                var loading = new WebViewLoadingEventArgs(uri, true);
                Reflect.Raise(Widget, "OnDocumentLoading", loading);
                if (loading.Cancel)
                    return null;
                Set("Url", uri);
                // As in a browser, the page loads after the call.
                UiLoop.Post(() =>
                {
                    Reflect.Raise(Widget, "OnNavigated", new WebViewLoadedEventArgs(uri));
                    Reflect.Raise(Widget, "OnDocumentLoaded", new WebViewLoadedEventArgs(uri));
                });
                return null;
            // Scripts are never run here, so ExecuteScript always gives null and
            // ExecuteScriptAsync a finished task with null, where a real WebView runs the script
            // in the page and gives back its result as a string.
            case "ExecuteScript": return null;
            case "ExecuteScriptAsync": return Task.FromResult<string>(null);
        }
        return base.Call(method, name, args);
    }
}

public class UITimerHandler : HeadlessHandler
{
    bool running;

    internal double Due { get; private set; }

    double Interval => Math.Max(0.001, Get<double>("Interval"));

    protected override object Call(MethodInfo method, string name, object[] args)
    {
        switch (name)
        {
            case "Start":
                running = true;
                Due = UiLoop.Now + Interval;
                UiLoop.AddTimer(this);
                return null;
            case "Stop":
                running = false;
                UiLoop.RemoveTimer(this);
                return null;
            case "set_Interval":
                base.Call(method, name, args);
                Due = UiLoop.Now + Interval;
                return null;
        }
        return base.Call(method, name, args);
    }

    internal void Tick()
    {
        Due = UiLoop.Now + Interval;
        if (running && !Widget.IsDisposed)
            Reflect.Raise(Widget, "OnElapsed", EventArgs.Empty);
    }
}

public class TabControlHandler : HeadlessHandler
{
    protected override object Call(MethodInfo method, string name, object[] args)
    {
        switch (name)
        {
            case "InsertTab":
                if (Get<int>("SelectedIndex") < 0)
                    Set("SelectedIndex", 0);
                return null;
            case "RemoveTab" or "ClearTabs":
                var count = ((TabControl)Widget).Pages.Count;
                if (Get<int>("SelectedIndex") >= count || name == "ClearTabs")
                    Set("SelectedIndex", name == "ClearTabs" ? -1 : count - 1);
                return null;
        }
        return base.Call(method, name, args);
    }
}

/// <summary>GridView and TreeGridView: selection by row, and the tree's selected item.</summary>
public class GridHandler : HeadlessHandler
{
    readonly List<int> rows = new();
    ITreeGridItem selectedItem;

    protected override object Call(MethodInfo method, string name, object[] args)
    {
        switch (name)
        {
            case "SelectRow":
                if (!Get<bool>("AllowMultipleSelection"))
                    rows.Clear();
                if (!rows.Contains((int)args[0]))
                    rows.Add((int)args[0]);
                SelectionChanged();
                return null;
            case "UnselectRow":
                if (rows.Remove((int)args[0]))
                    SelectionChanged();
                return null;
            case "SelectAll":
                rows.Clear();
                rows.AddRange(Enumerable.Range(0, Rows().Count));
                SelectionChanged();
                return null;
            case "UnselectAll":
                if (rows.Count > 0 || selectedItem != null)
                {
                    rows.Clear();
                    selectedItem = null;
                    SelectionChanged();
                }
                return null;
            case "get_SelectedRows":
                if (Widget is TreeGridView)
                    return selectedItem == null ? Array.Empty<int>() : new[] { Rows().IndexOf(selectedItem) }.Where(i => i >= 0).ToArray();
                return rows.ToArray();
            case "set_SelectedRows":
                rows.Clear();
                rows.AddRange((IEnumerable<int>)args[0] ?? []);
                if (Widget is TreeGridView)
                    selectedItem = rows.Count > 0 && rows[0] < Rows().Count ? (ITreeGridItem)Rows()[rows[0]] : null;
                SelectionChanged();
                return null;
            case "BeginEdit":
                Editing = ((int)args[0], (int)args[1]);
                return null;
            case "get_SelectedItem": return selectedItem;
            case "set_SelectedItem":
                if (!Equals(selectedItem, args[0]))
                {
                    selectedItem = (ITreeGridItem)args[0];
                    SelectionChanged();
                }
                return null;
            case "get_SelectedItems":
                if (Widget is TreeGridView)
                    return selectedItem == null ? Array.Empty<object>() : new object[] { selectedItem };
                var all = Rows();
                return rows.Where(i => i < all.Count).Select(i => all[i]).ToArray();
            case "set_DataStore":
                base.Call(method, name, args);
                if (rows.Count > 0 || selectedItem != null)
                {
                    rows.Clear();
                    selectedItem = null;
                    SelectionChanged();
                }
                return null;
        }
        return base.Call(method, name, args);
    }

    /// <summary>The row and column of the cell being edited (BeginEdit), until its text is set.</summary>
    public (int Row, int Column)? Editing { get; set; }

    void SelectionChanged()
    {
        if (Widget is TreeGridView && selectedItem == null && rows.Count > 0)
            selectedItem = rows[0] < Rows().Count ? (ITreeGridItem)Rows()[rows[0]] : null;
        Reflect.Raise(Widget, "OnSelectionChanged", EventArgs.Empty);
        if (Widget is TreeGridView)
            Reflect.Raise(Widget, "OnSelectedItemChanged", EventArgs.Empty);
    }

    /// <summary>The rows as shown: a grid's items, or a tree's visible (expanded) items in order.</summary>
    public List<object> Rows()
    {
        var list = new List<object>();
        if (Widget is TreeGridView tree)
            AddTree(tree.DataStore, list);
        else if (Widget is GridView grid && grid.DataStore != null)
            list.AddRange(grid.DataStore.Cast<object>());
        return list;
    }

    static void AddTree(IDataStore<ITreeGridItem> store, List<object> list)
    {
        if (store == null)
            return;
        for (int i = 0; i < store.Count; i++)
        {
            var item = store[i];
            list.Add(item);
            if (item.Expanded && item is IDataStore<ITreeGridItem> children)
                AddTree(children, list);
        }
    }
}

public class ContextMenuHandler : HeadlessHandler
{
    protected override object Call(MethodInfo method, string name, object[] args)
    {
        if (name == "Show")
        {
            var menu = (ContextMenu)Widget;
            Reflect.Raise(menu, "OnOpening", EventArgs.Empty);
            foreach (var item in menu.Items)
                Reflect.Raise(item, "OnValidate", EventArgs.Empty);
            Platform.OpenPopups.Remove(menu);
            Platform.OpenPopups.Add(menu);
            return null;
        }
        return base.Call(method, name, args);
    }

    internal static void Close(ContextMenu menu)
    {
        if (Platform.OpenPopups.Remove(menu))
        {
            Reflect.Raise(menu, "OnClosing", EventArgs.Empty);
            Reflect.Raise(menu, "OnClosed", EventArgs.Empty);
        }
    }
}

public class DataObjectHandler : HeadlessHandler
{
    // Every clipboard shares one store, as the desktop has one clipboard.
    static readonly Dictionary<string, object> clipboard = new();
    readonly Dictionary<string, object> own = new();
    /// <summary>
    /// The Clipboard handler reads and writes a static dictionary that lives only in this process,
    /// unlike Eto.Wpf, whose Clipboard goes through the system clipboard that other programs share.
    /// Any other data object keeps its own dictionary.
    /// </summary>
    Dictionary<string, object> data => Interface == typeof(Clipboard.IHandler) ? clipboard : own;

    protected override object Call(MethodInfo method, string name, object[] args)
    {
        switch (name)
        {
            case "get_Text": return data.GetValueOrDefault("text/plain");
            case "set_Text": Put("text/plain", args[0]); return null;
            case "get_Html": return data.GetValueOrDefault("text/html");
            case "set_Html": Put("text/html", args[0]); return null;
            case "get_Image": return data.GetValueOrDefault("image");
            case "set_Image": Put("image", args[0]); return null;
            case "get_Uris": return data.GetValueOrDefault("uris");
            case "set_Uris": Put("uris", args[0]); return null;
            case "get_ContainsText": return data.ContainsKey("text/plain");
            case "get_ContainsHtml": return data.ContainsKey("text/html");
            case "get_ContainsImage": return data.ContainsKey("image");
            case "get_ContainsUris": return data.ContainsKey("uris");
            case "get_Types": return data.Keys.ToArray();
            case "Contains": return data.ContainsKey((string)args[0]);
            case "Clear": data.Clear(); return null;
            case "SetString" or "SetData" or "SetObject": Put((string)args[1], args[0]); return null;
            case "TrySetObject": Put((string)args[1], args[0]); return true;
            case "GetString" or "GetData" or "GetObject": return data.GetValueOrDefault((string)args[0]);
            case "TryGetObject":
                args[2] = data.GetValueOrDefault((string)args[0]);
                return args[2] != null;
        }
        return base.Call(method, name, args);
    }

    void Put(string type, object value)
    {
        if (value == null)
            data.Remove(type);
        else
            data[type] = value;
    }
}

public class MessageBoxHandler : HeadlessHandler
{
    protected override object Call(MethodInfo method, string name, object[] args)
    {
        if (name != "ShowDialog")
            return base.Call(method, name, args);
        var choices = Get<MessageBoxButtons>("Buttons") switch
        {
            MessageBoxButtons.OKCancel => new[] { DialogResult.Ok, DialogResult.Cancel },
            MessageBoxButtons.YesNo => new[] { DialogResult.Yes, DialogResult.No },
            MessageBoxButtons.YesNoCancel => new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel },
            _ => new[] { DialogResult.Ok },
        };
        var type = Get<MessageBoxType>("Type");
        var prompt = $"[message box{(type == MessageBoxType.Information ? "" : ": " + type)}] {Get<string>("Caption")}\n  {Get<string>("Text")?.Replace("\n", "\n  ")}\n  buttons: {string.Join(" | ", choices.Select(c => c == DialogResult.Ok ? "OK" : c.ToString()))}";
        // The box is never drawn: the prompt goes to the headless console and the typed answer
        // picks the result, where Eto.Wpf shows a modal message box that waits for a click.
        var answer = HeadlessConsole.TakeAnswer(prompt)?.Trim();
        foreach (var choice in choices)
            if (string.Equals(answer, choice.ToString(), StringComparison.OrdinalIgnoreCase))
                return choice;
        // No answer or none that fits: what closing the box does.
        return choices.Contains(DialogResult.Cancel) ? DialogResult.Cancel : choices.Contains(DialogResult.No) ? DialogResult.No : DialogResult.Ok;
    }
}

/// <summary>Open/save file, select folder and other common dialogs: answered through the console.</summary>
public class CommonDialogHandler : HeadlessHandler
{
    protected override object Call(MethodInfo method, string name, object[] args)
    {
        if (name != "ShowDialog")
            return base.Call(method, name, args);
        var kind = Widget switch
        {
            OpenFileDialog => "open file",
            SaveFileDialog => "save file",
            SelectFolderDialog => "select folder",
            _ => Widget.GetType().Name,
        };
        var prompt = $"[{kind}] {Get<string>("Title")}";
        if (Widget is FileDialog fd)
        {
            if (fd.Filters.Count > 0)
                prompt += "\n  filters: " + string.Join(" | ", fd.Filters.Select(f => $"{f.Name} ({string.Join(";", f.Extensions ?? [])})"));
            if (!string.IsNullOrEmpty(Get<string>("FileName")))
                prompt += "\n  file name: " + Get<string>("FileName");
        }
        var directory = Get("Directory", method.DeclaringType.GetProperty("Directory")?.PropertyType ?? typeof(object));
        if (directory != null && directory.ToString() != "")
            prompt += "\n  directory: " + directory;
        prompt += Widget is FileDialog or SelectFolderDialog ? "\n  answer with a path, empty to cancel" : "\n  answer OK or Cancel";
        // The dialog is answered from the console rather than shown. Eto.Wpf instead opens the
        // system file or folder dialog and takes the path from the user's choice there.
        var answer = HeadlessConsole.TakeAnswer(prompt)?.Trim();
        if (string.IsNullOrEmpty(answer) || answer.Equals("cancel", StringComparison.OrdinalIgnoreCase))
            return DialogResult.Cancel;
        switch (Widget)
        {
            case OpenFileDialog:
                var paths = answer.Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(Path.GetFullPath).ToArray();
                if (!Get<bool>("MultiSelect"))
                    paths = paths.Take(1).ToArray();
                Set("FileName", paths[0]);
                Set("Filenames", paths);
                return DialogResult.Ok;
            case FileDialog:
                Set("FileName", Path.GetFullPath(answer));
                return DialogResult.Ok;
            case SelectFolderDialog:
                Set("Directory", Path.GetFullPath(answer));
                return DialogResult.Ok;
        }
        return answer.Equals("ok", StringComparison.OrdinalIgnoreCase) ? DialogResult.Ok : DialogResult.Cancel;
    }
}

public class ScreensHandler : HeadlessHandler
{
    static Screen primary;

    protected override object Call(MethodInfo method, string name, object[] args)
    {
        switch (name)
        {
            case "get_PrimaryScreen": return Primary;
            // Only one screen is ever reported, the cached primary one, whereas Eto.Wpf lists
            // every monitor attached to the machine.
            case "get_Screens": return new[] { Primary };
        }
        return base.Call(method, name, args);
    }

    static Screen Primary => primary ??= new Screen((Screen.IHandler)Platform.CreateHandler(typeof(Screen.IHandler)));
}

public class ScreenHandler : HeadlessHandler
{
    /// <summary>
    /// Every screen reports these fixed values, a 1920 by 1080 area at scale 1, where Eto.Wpf reads
    /// the real bounds, working area and DPI scale of the monitor.
    /// </summary>
    protected override object DefaultValue(string name, Type type) => name switch
    {
        "Bounds" => new RectangleF(0, 0, 1920, 1080),
        "WorkingArea" => new RectangleF(0, 0, 1920, 1040),
        "Scale" or "RealScale" => 1f,
        "BitsPerPixel" => 32,
        "IsPrimary" => true,
        _ => base.DefaultValue(name, type),
    };
}

/// <summary>Fonts: metrics from the size, monospaced-looking measuring (0.6 em a character).</summary>
public class FontHandler : HeadlessHandler
{
    float size = 9;
    FontFamily family;

    protected override object Call(MethodInfo method, string name, object[] args)
    {
        float px = size * 96f / 72f;
        switch (name)
        {
            case "Create":
                switch (args[0])
                {
                    case FontFamily f: family = f; break;
                    case SystemFont: family = new FontFamily("Segoe UI"); break;
                    case FontTypeface t: family = t.Family; break;
                }
                size = args[1] switch { float f => f, null => 9f, _ => Convert.ToSingle(args[1]) };
                Set("FontStyle", args[0] is SystemFont s && s is SystemFont.Bold or SystemFont.TitleBar ? FontStyle.Bold : args.Length == 4 ? args[2] : FontStyle.None, false);
                Set("FontDecoration", args[^1], false);
                return null;
            case "get_Size": return size;
            case "get_Family": return family;
            case "get_FamilyName": return family?.Name;
            case "get_LineHeight": return px * 1.25f;
            case "get_Ascent": return px * 0.95f;
            case "get_Baseline": return px * 0.95f;
            case "get_Descent": return px * 0.3f;
            case "get_XHeight": return px * 0.5f;
            case "get_Leading": return px * 0.1f;
            case "get_UnderlinePosition": return px * 0.1f;
            case "get_UnderlineThickness": return 1f;
            case "MeasureString": return Measure((string)args[0]);
        }
        return base.Call(method, name, args);
    }

    public SizeF Measure(string text)
    {
        float px = size * 96f / 72f;
        var lines = (text ?? "").Replace("\r", "").Split('\n');
        // Text is measured as if monospaced, 0.6 of the pixel size per character of the longest
        // line and 1.25 per line, unlike Eto.Wpf, which measures the real glyphs. For example, at
        // 9 points (12 px) "abc" measures 21.6 by 15.
        return new SizeF(lines.Max(l => l.Length) * px * 0.6f, lines.Length * px * 1.25f);
    }

    public static SizeF Measure(Font font, string text) =>
        (font ?? SystemFonts.Default()).Handler is FontHandler h ? h.Measure(text) : new SizeF((text?.Length ?? 0) * 7, 15);
}

public class FontFamilyHandler : HeadlessHandler
{
    protected override object Call(MethodInfo method, string name, object[] args)
    {
        if (name == "Create" && args.Length == 1 && args[0] is string familyName)
        {
            Set("Name", familyName, false);
            Set("LocalizedName", familyName, false);
            return null;
        }
        return base.Call(method, name, args);
    }
}

public class GraphicsHandler : HeadlessHandler
{
    protected override object Call(MethodInfo method, string name, object[] args)
    {
        if (name == "MeasureString")
            return FontHandler.Measure((Font)args[0], (string)args[1]);
        return base.Call(method, name, args);
    }
}

public class FormattedTextHandler : HeadlessHandler
{
    protected override object Call(MethodInfo method, string name, object[] args)
    {
        if (name == "Measure")
        {
            var size = FontHandler.Measure(Get<Font>("Font"), Get<string>("Text"));
            var max = Get<SizeF>("MaximumSize");
            return new SizeF(max.Width > 0 ? Math.Min(max.Width, size.Width) : size.Width, size.Height);
        }
        return base.Call(method, name, args);
    }
}

/// <summary>Bitmaps keep 32-bit ARGB pixels; files and streams give their size (PNG header) only.</summary>
public class BitmapHandler : HeadlessHandler
{
    int[] pixels = new int[1];
    GCHandle pin;

    public Size PixelSize { get; private set; } = new(1, 1);

    protected override object Call(MethodInfo method, string name, object[] args)
    {
        switch (name)
        {
            case "Create" when args.Length == 1 && args[0] is string file:
                // Only the width and height are read from a PNG header, and any other file gives
                // 16x16. The pixels all start as zero, unlike Eto.Wpf, which decodes the image
                // itself.
                using (var stream = File.OpenRead(file))
                    Create(SizeOf(stream));
                return null;
            case "Create" when args.Length == 1 && args[0] is Stream stream:
                Create(SizeOf(stream));
                return null;
            case "Create" when args.Length == 3 && args[0] is int w:
                Create(new Size(w, (int)args[1]));
                return null;
            case "Create" when args.Length == 4 && args[0] is Image:
                Create(new Size((int)args[1], (int)args[2]));
                return null;
            case "get_Size": return PixelSize;
            case "Lock":
                if (!pin.IsAllocated)
                    pin = GCHandle.Alloc(pixels, GCHandleType.Pinned);
                return new HeadlessBitmapData((Image)Widget, pin.AddrOfPinnedObject(), PixelSize.Width * 4, pixels, PixelSize.Width);
            case "Unlock":
                if (pin.IsAllocated)
                    pin.Free();
                return null;
            case "GetPixel": return Color.FromArgb(pixels[(int)args[1] * PixelSize.Width + (int)args[0]]);
            case "Clone":
                var rect = (Rectangle?)args[0] ?? new Rectangle(PixelSize);
                var copy = new Bitmap(rect.Width, rect.Height, PixelFormat.Format32bppRgba);
                var target = (BitmapHandler)copy.Handler;
                for (int y = 0; y < rect.Height; y++)
                    Array.Copy(pixels, (rect.Y + y) * PixelSize.Width + rect.X, target.pixels, y * rect.Width, rect.Width);
                return copy;
            case "Save" when args[0] is string path:
                // Saving writes an empty file and ignores the format argument, where Eto.Wpf
                // encodes the pixels into the image format it is asked for.
                File.WriteAllBytes(path, []);
                return null;
        }
        return base.Call(method, name, args);
    }

    void Create(Size size)
    {
        PixelSize = new Size(Math.Max(1, size.Width), Math.Max(1, size.Height));
        pixels = new int[PixelSize.Width * PixelSize.Height];
    }

    /// <summary>The size in a PNG header, else 16x16.</summary>
    static Size SizeOf(Stream stream)
    {
        var header = new byte[24];
        int read = 0, n;
        while (read < 24 && (n = stream.Read(header, read, 24 - read)) > 0)
            read += n;
        if (read == 24 && header[1] == 'P' && header[2] == 'N' && header[3] == 'G')
            return new Size(BigEndian(header, 16), BigEndian(header, 20));
        return new Size(16, 16);
    }

    static int BigEndian(byte[] b, int i) => (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3];
}

public class HeadlessBitmapData : BitmapData
{
    readonly int[] pixels;
    readonly int width;

    public HeadlessBitmapData(Image image, nint data, int scanWidth, int[] pixels, int width)
        : base(image, data, scanWidth, 32, null, false)
    {
        this.pixels = pixels;
        this.width = width;
    }

    public override int TranslateArgbToData(int argb) => argb;

    public override int TranslateDataToArgb(int bitmapData) => bitmapData;

    public override Color GetPixel(int x, int y) => Color.FromArgb(pixels[y * width + x]);

    public override void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color.ToArgb();
}

public class IconHandler : HeadlessHandler
{
    protected override object Call(MethodInfo method, string name, object[] args)
    {
        switch (name)
        {
            case "Create" when args[0] is IEnumerable<IconFrame> frames:
                Set("Frames", frames.ToArray(), false);
                return null;
            case "Create" when args[0] is Stream stream:
                // A stream becomes one frame built from a bitmap sized from its PNG header, not
                // the decoded frames of an icon file.
                Set("Frames", new[] { new IconFrame(1, new Bitmap(stream)) }, false);
                return null;
            case "Create" when args[0] is string file:
                Set("Frames", new[] { new IconFrame(1, new Bitmap(file)) }, false);
                return null;
            case "get_Size":
                var first = Get<IEnumerable<IconFrame>>("Frames").FirstOrDefault();
                return first?.Size ?? new Size(16, 16);
        }
        return base.Call(method, name, args);
    }
}

/// <summary>Icon frames: the frame's control object is its bitmap (or the stream loader giving it).</summary>
public class IconFrameHandler : HeadlessHandler
{
    protected override object Call(MethodInfo method, string name, object[] args)
    {
        switch (name)
        {
            case "Create" when args[1] is Stream stream: return new Bitmap(stream);
            case "Create": return args[1];
            case "GetBitmap": return BitmapOf((IconFrame)args[0]);
            case "GetPixelSize": return BitmapOf((IconFrame)args[0])?.Size ?? new Size(16, 16);
        }
        return base.Call(method, name, args);
    }

    static Bitmap BitmapOf(IconFrame frame) => frame.ControlObject switch
    {
        Bitmap bitmap => bitmap,
        Func<Stream> load => LoadOnce(frame, load),
        _ => null,
    };

    static readonly System.Runtime.CompilerServices.ConditionalWeakTable<IconFrame, Bitmap> loaded = new();

    static Bitmap LoadOnce(IconFrame frame, Func<Stream> load) => loaded.GetValue(frame, _ =>
    {
        using var stream = load();
        return new Bitmap(stream);
    });
}
