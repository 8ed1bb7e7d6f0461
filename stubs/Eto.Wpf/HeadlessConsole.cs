// Stand-in for the desktop's screen, mouse and keyboard: a text console over the headless WPF
// platform. It prints the open windows as an indented tree of their visible controls (clickable and
// editable ones numbered), clicks items, sets field texts and answers message boxes and file dialogs;
// items that say where they lie on their control can be right-clicked and dragged with the mouse.
using System.Text;
using Eto.Forms;
using Eto.Wpf.Forms;

namespace Eto.Wpf;

/// <summary>A control (or other stand-in) that shows itself on the console with its own lines.</summary>
public interface IConsoleView
{
    /// <summary>The lines to show; items with a Click or SetText action are numbered.</summary>
    IEnumerable<ConsoleItem> ConsoleItems { get; }

    /// <summary>True: the items replace the control's own state and children; false: they come first.</summary>
    bool ConsoleReplacesContent => true;
}

/// <summary>One line of a console view: its text, indented by <see cref="Indent"/> levels.</summary>
public class ConsoleItem
{
    public ConsoleItem(string text, Action click = null, Action<string> setText = null, int indent = 0, Eto.Drawing.PointF? mouse = null)
    {
        Text = text;
        Click = click;
        SetText = setText;
        Indent = indent;
        Mouse = mouse;
    }

    public string Text { get; }
    public Action Click { get; }
    public Action<string> SetText { get; }
    public int Indent { get; }
    /// <summary>Where the item lies on its control, for a right click or a drag of the mouse.</summary>
    public Eto.Drawing.PointF? Mouse { get; }
}

public static class HeadlessConsole
{
    sealed record Entry(string Label, Action Click, Action<string> SetText, bool Enabled, Control Control = null, Eto.Drawing.PointF? At = null);

    static readonly object startLock = new();
    static readonly Queue<string> answers = new();
    static readonly HashSet<MenuItem> openMenus = new();
    static List<Entry> last;

    /// <summary>Reads one line of user input for a dialog that has no answer waiting (null: end of input).</summary>
    public static Func<string> ReadLine { get; set; } = Console.ReadLine;

    /// <summary>Where dialogs print themselves when they read their answer.</summary>
    public static TextWriter Out { get; set; } = Console.Out;

    /// <summary>The open windows, in order.</summary>
    public static IReadOnlyList<Window> Windows => Platform.OpenWindows;

    /// <summary>
    /// Creates the Eto application on the headless platform on a new UI thread running its loop, and
    /// returns once it is ready. Safe to call more than once (one application per process).
    /// </summary>
    public static void Start()
    {
        lock (startLock)
        {
            if (UiLoop.Thread != null)
            {
                UseOnThisThread();
                return;
            }
            Exception error = null;
            using var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                Application app;
                try
                {
                    SynchronizationContext.SetSynchronizationContext(new UiSynchronizationContext());
                    platform = new Platform();
                    app = new Application(platform);
                    app.UIThreadCheckMode = UIThreadCheckMode.None;
                }
                catch (Exception ex)
                {
                    error = ex;
                    return;
                }
                finally
                {
                    ready.Set();
                }
                app.Run();
            }) { IsBackground = true, Name = "Eto UI" };
            UiLoop.Thread = thread;
            thread.Start();
            ready.Wait();
            if (error != null)
            {
                UiLoop.Thread = null;
                throw new InvalidOperationException("Could not start the headless Eto application.", error);
            }
            UseOnThisThread();
        }
    }

    static Platform platform;

    // Eto keeps its platform per thread (defaulting to the first one made): make it this thread's too.
    static void UseOnThisThread()
    {
        if (Eto.Platform.Instance != platform)
            Eto.Platform.Initialize(platform);
    }

    /// <summary>
    /// Runs <paramref name="action"/> on the UI thread; returns when it has finished (and the loop is
    /// idle), or when it waits in a modal loop it opened. Its exceptions reach the caller.
    /// </summary>
    public static void Run(Action action) => UiLoop.Run(action);

    /// <summary>Returns when the UI thread is idle (waiting for work, possibly inside a modal loop).</summary>
    public static void WaitIdle() => UiLoop.Run(() => { });

    /// <summary>Runs <paramref name="func"/> on the UI thread and returns its result (it must not open a modal loop).</summary>
    public static T Run<T>(Func<T> func)
    {
        T result = default;
        UiLoop.Invoke(() => result = func());
        return result;
    }

    /// <summary>Queues the answer for the next message box or file dialog.</summary>
    public static void Answer(string text)
    {
        lock (answers)
            answers.Enqueue(text ?? "");
    }

    /// <summary>The next queued answer, or (none queued) prints the prompt and reads a line.</summary>
    public static string TakeAnswer(string prompt)
    {
        lock (answers)
        {
            if (answers.Count > 0)
                return answers.Dequeue();
        }
        Write(prompt);
        Out.Write("answer> ");
        Out.Flush();
        return ReadLine?.Invoke();
    }

    internal static void Write(string text)
    {
        Out.WriteLine(text);
        Out.Flush();
    }

    /// <summary>The open windows as text; numbers the clickable and editable items for Click and Set.</summary>
    public static string Screen()
    {
        if (!UiLoop.IsUIThread && UiLoop.Thread != null)
            return Run(Screen);
        var (text, entries) = Build();
        last = entries;
        return text;
    }

    /// <summary>Clicks the numbered item, or the first one whose text equals (else contains) <paramref name="numberOrText"/>.</summary>
    public static void Click(string numberOrText) => UiLoop.Run(() =>
    {
        var entry = Find(numberOrText, e => e.Click != null);
        if (!entry.Enabled)
            throw new InvalidOperationException($"'{entry.Label}' is disabled.");
        entry.Click();
    });

    /// <summary>Right-clicks the numbered (or named) item: presses and releases the secondary button on it.</summary>
    public static void RightClick(string numberOrText) => UiLoop.Run(() =>
    {
        var entry = Find(numberOrText, e => e.At != null);
        PressAndRelease(entry.Control, MouseButtons.Alternate, entry.At.Value, entry.At.Value);
    });

    /// <summary>Drags the numbered (or named) item with the primary button onto another item of its control.</summary>
    public static void Drag(string numberOrText, string ontoNumberOrText) => UiLoop.Run(() =>
    {
        var from = Find(numberOrText, e => e.At != null);
        var onto = Find(ontoNumberOrText, e => e.At != null && e.Control == from.Control);
        PressAndRelease(from.Control, MouseButtons.Primary, from.At.Value, onto.At.Value);
    });

    static void PressAndRelease(Control control, MouseButtons button, Eto.Drawing.PointF down, Eto.Drawing.PointF up)
    {
        Reflect.Raise(control, "OnMouseDown", new MouseEventArgs(button, Keys.None, down));
        Reflect.Raise(control, "OnMouseUp", new MouseEventArgs(button, Keys.None, up));
    }

    /// <summary>Sets the text of the numbered field, as typing it would.</summary>
    public static void Set(int number, string text) => Set(number.ToString(), text);

    /// <summary>Sets the text of the numbered (or named) field, as typing it would.</summary>
    public static void Set(string numberOrText, string text) => UiLoop.Run(() =>
    {
        var entry = Find(numberOrText, e => e.SetText != null);
        if (!entry.Enabled)
            throw new InvalidOperationException($"'{entry.Label}' is disabled.");
        entry.SetText(text);
    });

    /// <summary>Types the text in the box; a text ending in a new line presses Enter after it.</summary>
    static void Type(TextBox box, string text)
    {
        box.Text = text.TrimEnd('\n');
        if (text.EndsWith('\n'))
            Reflect.Raise(box, "OnKeyDown", new KeyEventArgs(Keys.Enter, KeyEventType.KeyDown));
    }

    static Entry Find(string key, Func<Entry, bool> usable)
    {
        key = key?.Trim() ?? "";
        if (int.TryParse(key, out var number))
        {
            var entries = last ??= Build().Entries;
            if (number < 1 || number > entries.Count || !usable(entries[number - 1]))
                throw new ArgumentException($"No item [{number}] to use on the screen.");
            return entries[number - 1];
        }
        var fresh = Build().Entries.Where(usable).ToList();
        return fresh.FirstOrDefault(e => string.Equals(e.Label, key, StringComparison.OrdinalIgnoreCase))
            ?? fresh.FirstOrDefault(e => e.Label.Contains(key, StringComparison.OrdinalIgnoreCase))
            ?? throw new ArgumentException($"No item '{key}' on the screen.");
    }

    // Building the screen

    sealed class Builder
    {
        public readonly StringBuilder Text = new();
        public readonly List<Entry> Entries = new();
        public readonly HashSet<object> Seen = new();
        /// <summary>Inside a collapsed splitter panel only its tab strips show.</summary>
        public bool Collapsed;

        public void Line(int indent, string text, Action click = null, Action<string> setText = null, string label = null, bool enabled = true, Control control = null, Eto.Drawing.PointF? at = null)
        {
            Text.Append(' ', indent * 2);
            if (click != null || setText != null)
            {
                Entries.Add(new Entry(label ?? text, click, setText, enabled, control, at));
                Text.Append('[').Append(Entries.Count).Append("] ");
            }
            Text.Append((text ?? "").Replace("\r", "").Replace("\n", "\n" + new string(' ', indent * 2 + 2)));
            if (!enabled)
                Text.Append(" (disabled)");
            Text.AppendLine();
        }
    }

    static (string Text, List<Entry> Entries) Build()
    {
        var b = new Builder();
        foreach (var window in Platform.OpenWindows.ToList())
        {
            if (!window.Visible)
                continue;
            b.Line(0, $"{(window is Dialog ? "dialog" : "window")}: {window.Title}{(window.WindowState == WindowState.Minimized ? " (minimized)" : "")}");
            if (window is IConsoleView view && ViewItems(b, view, 1))
                continue;
            if (window.Menu != null)
                Menu(b, window.Menu.Items, 1, "menu: ");
            if (window.ToolBar != null)
                ToolBar(b, window.ToolBar, 1);
            Node(b, window.Content, 1);
            if (window is Dialog dialog)
                foreach (var button in dialog.NegativeButtons.Concat(dialog.PositiveButtons))
                    Node(b, button, 1);
        }
        foreach (var popup in Platform.OpenPopups.ToList())
        {
            b.Line(0, "context menu:");
            Menu(b, popup.Items, 1, "", popup);
        }
        return (b.Text.ToString(), b.Entries);
    }

    static bool ViewItems(Builder b, IConsoleView view, int indent)
    {
        foreach (var item in view.ConsoleItems ?? [])
            b.Line(indent + item.Indent, item.Text, item.Click, item.SetText, enabled: (view as Control)?.Enabled ?? true, control: view as Control, at: item.Mouse);
        return view.ConsoleReplacesContent;
    }

    static string Plain(string text) => (text ?? "").Replace("&&", "\u0001").Replace("&", "").Replace("\u0001", "&");

    static void Menu(Builder b, IEnumerable<MenuItem> items, int indent, string prefix, ContextMenu popup = null)
    {
        foreach (var item in items)
        {
            if (!item.Visible || item is SeparatorMenuItem)
                continue;
            var text = Plain(item.Text);
            var shortcut = item.Shortcut != Keys.None ? $" ({item.Shortcut})" : "";
            if (item is ButtonMenuItem sub && sub.Items.Count > 0)
            {
                var open = openMenus.Contains(sub);
                b.Line(indent, $"{prefix}{text} {(open ? "v" : ">")}", () => ToggleMenu(sub), label: text, enabled: item.Enabled);
                if (open)
                    Menu(b, sub.Items, indent + 1, "", popup);
                continue;
            }
            var mark = item switch
            {
                CheckMenuItem c => c.Checked ? "[x] " : "[ ] ",
                RadioMenuItem r => r.Checked ? "(o) " : "( ) ",
                _ => "",
            };
            b.Line(indent, prefix + mark + text + shortcut, () => ClickMenu(item, popup), label: text, enabled: item.Enabled);
        }
    }

    static void ToggleMenu(ButtonMenuItem item)
    {
        if (openMenus.Remove(item))
            return;
        Reflect.Raise(item, "OnOpening", EventArgs.Empty);
        foreach (var child in item.Items)
            Reflect.Raise(child, "OnValidate", EventArgs.Empty);
        openMenus.Add(item);
    }

    static void ClickMenu(MenuItem item, ContextMenu popup)
    {
        openMenus.Clear();
        if (popup != null)
            ContextMenuHandler.Close(popup);
        switch (item)
        {
            case CheckMenuItem check:
                check.Checked = !check.Checked;
                break;
            case RadioMenuItem radio:
                foreach (var other in (radio.Parent as ISubmenu)?.Items.OfType<RadioMenuItem>() ?? [])
                    if (other != radio && other.Checked)
                        other.Checked = false;
                radio.Checked = true;
                break;
        }
        item.PerformClick();
    }

    static void ToolBar(Builder b, ToolBar toolBar, int indent)
    {
        foreach (var item in toolBar.Items)
        {
            if (item is SeparatorToolItem || !item.Visible)
                continue;
            var text = Plain(string.IsNullOrEmpty(item.Text) ? item.ToolTip : item.Text);
            var mark = item is CheckToolItem c ? (c.Checked ? "[x] " : "[ ] ") : "";
            b.Line(indent, "tool: " + mark + text, () =>
            {
                if (item is CheckToolItem check)
                    check.Checked = !check.Checked;
                Reflect.Raise(item, "OnClick", EventArgs.Empty);
            }, label: text, enabled: item.Enabled);
        }
    }

    static void Node(Builder b, Control control, int indent)
    {
        if (control == null || !control.Visible || !b.Seen.Add(control))
            return;
        if (control is IConsoleView view && ViewItems(b, view, indent))
            return;
        if (b.Collapsed && control is not (Container or TabControl))
            return;
        // As on the desktop, a control inside a disabled container is disabled too.
        var enabled = control.Enabled && control.Parents.OfType<Control>().All(p => p.Enabled);
        switch (control)
        {
            case TabControl tabs:
                var pages = tabs.Pages.Where(p => p.Visible).ToList();
                foreach (var page in pages)
                    b.Line(indent, $"tab: {page.Text}{(page == tabs.SelectedPage ? " *" : "")}", () => tabs.SelectedPage = page, label: page.Text, enabled: enabled);
                if (tabs.SelectedPage != null && !b.Collapsed)
                    Node(b, tabs.SelectedPage, indent + 1);
                return;
            case GroupBox group:
                b.Line(indent, "group: " + group.Text);
                Node(b, group.Content, indent + 1);
                return;
            case Expander expander:
                b.Line(indent, "expander " + (expander.Expanded ? "v" : ">"), () => expander.Expanded = !expander.Expanded, enabled: enabled);
                Node(b, expander.Header, indent + 1);
                if (expander.Expanded)
                    Node(b, expander.Content, indent + 1);
                return;
            case Label label:
                if (!string.IsNullOrEmpty(label.Text))
                    b.Line(indent, "label: " + label.Text);
                return;
            case LinkButton link:
                b.Line(indent, "link: " + link.Text, () => Reflect.Raise(link, "OnClick", EventArgs.Empty), label: link.Text, enabled: enabled);
                return;
            case Button button:
                var caption = Plain(string.IsNullOrEmpty(button.Text) ? button.ToolTip ?? "(image)" : button.Text);
                b.Line(indent, "button: " + caption, () => Reflect.Raise(button, "OnClick", EventArgs.Empty), label: caption, enabled: enabled);
                return;
            case CheckBox check:
                b.Line(indent, $"check box: {(check.Checked == true ? "[x]" : "[ ]")} {check.Text}", () => check.Checked = !(check.Checked ?? false), label: check.Text, enabled: enabled);
                return;
            case RadioButton radio:
                b.Line(indent, $"radio: {(radio.Checked ? "(o)" : "( )")} {radio.Text}", () =>
                {
                    foreach (var other in radio.Parent?.Controls.OfType<RadioButton>() ?? [])
                        if (other != radio && other.Checked)
                            other.Checked = false;
                    radio.Checked = true;
                }, label: radio.Text, enabled: enabled);
                return;
            case TextArea area:
                if (area.ReadOnly)
                    b.Line(indent, "text area (read-only):");
                else
                    b.Line(indent, "text area:", setText: t => area.Text = t, label: "text area", enabled: enabled);
                foreach (var line in (area.Text ?? "").Replace("\r", "").Split('\n'))
                    b.Line(indent + 1, "| " + line);
                return;
            case PasswordBox password:
                b.Line(indent, $"password box: \"{new string('*', password.Text?.Length ?? 0)}\"", setText: t => password.Text = t, label: "password box", enabled: enabled);
                return;
            case TextBox box:
                var placeholder = string.IsNullOrEmpty(box.Text) && !string.IsNullOrEmpty(box.PlaceholderText) ? $" ({box.PlaceholderText})" : "";
                var boxKind = box is SearchBox ? "search box" : "text box";
                if (box.ReadOnly)
                    b.Line(indent, $"{boxKind} (read-only): \"{box.Text}\"");
                else
                    b.Line(indent, $"{boxKind}: \"{box.Text}\"{placeholder}", setText: t => Type(box, t), label: box.PlaceholderText ?? "", enabled: enabled);
                return;
            case NumericStepper stepper:
                b.Line(indent, "number: " + stepper.Value, setText: t => stepper.Value = double.Parse(t, System.Globalization.CultureInfo.InvariantCulture), label: "number", enabled: enabled);
                return;
            case FontPicker picker:
                // Typing "Family Size" stands for choosing a font in the font dialog.
                b.Line(indent, $"font picker: {picker.Value?.FamilyName} {picker.Value?.Size}", setText: t =>
                {
                    var at = t.Trim().LastIndexOf(' ');
                    picker.Value = new Eto.Drawing.Font(t[..at].Trim(), float.Parse(t[(at + 1)..], System.Globalization.CultureInfo.InvariantCulture));
                }, label: "font picker", enabled: enabled);
                return;
            case ListControl list:
                ListItems(b, list, indent, enabled);
                return;
            case TreeGridView tree:
                TreeItems(b, tree, indent, enabled);
                return;
            case GridView grid:
                GridItems(b, grid, indent, enabled);
                return;
            case ProgressBar progress:
                b.Line(indent, progress.Indeterminate ? "progress: ..." : $"progress: {progress.Value}/{progress.MaxValue}");
                return;
            case Slider slider:
                b.Line(indent, $"slider: {slider.Value}", setText: t => slider.Value = int.Parse(t), label: "slider", enabled: enabled);
                return;
            case WebView web:
                b.Line(indent, "web view: " + (web.Url?.ToString() ?? web.DocumentTitle ?? ""));
                return;
            case Splitter splitter:
                SplitterPanel(b, splitter, splitter.Panel1, SplitterFixedPanel.Panel1, splitter.Panel1MinimumSize, indent);
                SplitterPanel(b, splitter, splitter.Panel2, SplitterFixedPanel.Panel2, splitter.Panel2MinimumSize, indent);
                return;
            case ImageView or Drawable when control is not Panel { Content: not null } && !string.IsNullOrEmpty(control.ToolTip):
                // A drawn button: it shows its tool tip and is pressed with the mouse.
                b.Line(indent, "button: " + control.ToolTip, () =>
                {
                    var press = new MouseEventArgs(MouseButtons.Primary, Keys.None, Eto.Drawing.PointF.Empty);
                    Reflect.Raise(control, "OnMouseDown", press);
                    Reflect.Raise(control, "OnMouseUp", press);
                }, label: control.ToolTip, enabled: enabled);
                return;
            case Panel entry when entry.Parent is StackLayout && HandlesMouseDown(entry):
                // An entry of a list that picks itself on a mouse press; the press bubbles up to its list.
                var entryText = string.Join(" ", entry.Children.OfType<Label>().Where(l => l.Visible && !string.IsNullOrEmpty(l.Text)).Select(l => l.Text));
                b.Line(indent, "item: " + entryText, () =>
                {
                    var press = new MouseEventArgs(MouseButtons.Primary, Keys.None, Eto.Drawing.PointF.Empty);
                    for (Control c = entry; c != null && !press.Handled; c = c.Parent)
                        Reflect.Raise(c, "OnMouseDown", press);
                }, label: entryText, enabled: enabled);
                return;
            case Container container:
                foreach (var child in container.Controls.ToList())
                    Node(b, child, indent);
                return;
            case TextControl text when !string.IsNullOrEmpty(text.Text):
                b.Line(indent, $"{control.GetType().Name}: {text.Text}");
                return;
        }
    }

    static bool HandlesMouseDown(Control control) =>
        control.GetType().GetMethod("OnMouseDown", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, [typeof(MouseEventArgs)])?.DeclaringType?.Assembly != typeof(Control).Assembly;

    /// <summary>
    /// A splitter's fixed panel given no more room than its minimum size is collapsed: only its
    /// tab strips are seen.
    /// </summary>
    static void SplitterPanel(Builder b, Splitter splitter, Control panel, SplitterFixedPanel side, int minimum, int indent)
    {
        var outer = b.Collapsed;
        b.Collapsed |= splitter.FixedPanel == side && splitter.RelativePosition <= minimum;
        Node(b, panel, indent);
        b.Collapsed = outer;
    }

    static void ListItems(Builder b, ListControl list, int indent, bool enabled)
    {
        var items = list.DataStore?.ToList() ?? [];
        var kind = list switch { ComboBox => "combo box", DropDown => "drop down", _ => "list" };
        if (list is ComboBox combo)
            b.Line(indent, $"{kind}: \"{combo.Text}\"", setText: t => combo.Text = t, label: kind, enabled: enabled);
        else
            b.Line(indent, kind + ":");
        for (int i = 0; i < items.Count; i++)
        {
            var index = i;
            var text = list.ItemTextBinding?.GetValue(items[i]) ?? items[i]?.ToString();
            b.Line(indent + 1, (i == list.SelectedIndex ? "* " : "") + text, () =>
            {
                list.SelectedIndex = index;
                if (list is ListBox)
                    Reflect.Raise(list, "OnActivated", EventArgs.Empty);
            }, label: text, enabled: enabled);
        }
    }

    static string RowText(Grid grid, object item)
    {
        var parts = new List<string>();
        foreach (var column in grid.Columns.Where(c => c.Visible))
        {
            var value = column.DataCell switch
            {
                TextBoxCell t => t.Binding?.GetValue(item),
                ImageTextCell t => t.TextBinding?.GetValue(item),
                CheckBoxCell c => c.Binding?.GetValue(item) == true ? "[x]" : "[ ]",
                ComboBoxCell c => c.Binding?.GetValue(item)?.ToString(),
                _ => null,
            };
            if (!string.IsNullOrEmpty(value))
                parts.Add(value);
        }
        if (parts.Count == 0)
            parts.Add(item is TreeGridItem t2 ? string.Join(" ", (t2.Values ?? []).Where(v => v is not Eto.Drawing.Image)) : item is IConsoleView v ? string.Join(" ", v.ConsoleItems.Select(c => c.Text)) : item?.ToString());
        return string.Join(" | ", parts);
    }

    static void GridItems(Builder b, GridView grid, int indent, bool enabled)
    {
        b.Line(indent, "grid:");
        var items = grid.DataStore?.Cast<object>().ToList() ?? [];
        var selected = grid.SelectedRows.ToHashSet();
        for (int i = 0; i < items.Count; i++)
        {
            var row = i;
            var item = items[i];
            var text = RowText(grid, item);
            b.Line(indent + 1, (selected.Contains(i) ? "* " : "") + text, () =>
            {
                grid.UnselectAll();
                grid.SelectRow(row);
                var column = grid.Columns.FirstOrDefault();
                var e = new GridCellMouseEventArgs(column, row, 0, item, MouseButtons.Primary, Keys.None, default);
                Reflect.Raise(grid, "OnCellClick", e);
                Reflect.Raise(grid, "OnCellDoubleClick", e);
            }, label: text, enabled: enabled);
        }
    }

    static void TreeItems(Builder b, TreeGridView tree, int indent, bool enabled)
    {
        b.Line(indent, "tree:");
        TreeLevel(b, tree, tree.DataStore, indent + 1, enabled);
    }

    static void TreeLevel(Builder b, TreeGridView tree, IDataStore<ITreeGridItem> store, int indent, bool enabled)
    {
        if (store == null)
            return;
        for (int i = 0; i < store.Count; i++)
        {
            var item = store[i];
            var text = RowText(tree, item);
            var mark = item.Expandable ? (item.Expanded ? "v " : "> ") : "  ";
            var selected = ReferenceEquals(tree.SelectedItem, item) ? "* " : "";
            if (EditedColumn(tree, item) is int column)
                b.Line(indent, $"cell: \"{CellText(tree.Columns[column], item)}\"", setText: t => EndEdit(tree, item, column, t), label: "cell", enabled: enabled);
            else
                b.Line(indent, selected + mark + text, () => ClickTreeItem(tree, item), label: text, enabled: enabled);
            if (item.Expandable && item.Expanded && item is IDataStore<ITreeGridItem> children)
                TreeLevel(b, tree, children, indent + 1, enabled);
        }
    }

    /// <summary>The column of the item's cell being edited, if any.</summary>
    static int? EditedColumn(TreeGridView tree, ITreeGridItem item) =>
        tree.Handler is Eto.Wpf.Forms.GridHandler { Editing: var (row, column) } handler && ReferenceEquals(handler.Rows().ElementAtOrDefault(row), item) ? column : null;

    static string CellText(GridColumn column, object item) => column.DataCell switch
    {
        TextBoxCell t => t.Binding?.GetValue(item),
        ImageTextCell t => t.TextBinding?.GetValue(item),
        _ => null,
    };

    /// <summary>Typing in the edited cell: its text is set and the edit ends.</summary>
    static void EndEdit(TreeGridView tree, ITreeGridItem item, int column, string text)
    {
        var handler = (Eto.Wpf.Forms.GridHandler)tree.Handler;
        var row = handler.Editing.Value.Row;
        handler.Editing = null;
        var gridColumn = tree.Columns[column];
        switch (gridColumn.DataCell)
        {
            case TextBoxCell t: t.Binding?.SetValue(item, text); break;
            case ImageTextCell t: t.TextBinding?.SetValue(item, text); break;
        }
        Reflect.Raise(tree, "OnCellEdited", new GridViewCellEventArgs(gridColumn, row, column, item));
    }

    /// <summary>
    /// A click on a tree item selects it; an expandable item toggles, a leaf is activated. A click
    /// on the leaf already selected is also the second click of a double click.
    /// </summary>
    static void ClickTreeItem(TreeGridView tree, ITreeGridItem item)
    {
        var again = ReferenceEquals(tree.SelectedItem, item);
        tree.SelectedItem = item;
        if (item.Expandable)
        {
            var expand = !item.Expanded;
            var cancel = new TreeGridViewItemCancelEventArgs(item);
            Reflect.Raise(tree, expand ? "OnExpanding" : "OnCollapsing", cancel);
            if (cancel.Cancel)
                return;
            item.Expanded = expand;
            Reflect.Raise(tree, expand ? "OnExpanded" : "OnCollapsed", new TreeGridViewItemEventArgs(item));
            return;
        }
        Reflect.Raise(tree, "OnActivated", new TreeGridViewItemEventArgs(item));
        if (again)
            Reflect.Raise(tree, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Primary, Keys.None, Eto.Drawing.PointF.Empty));
    }
}
