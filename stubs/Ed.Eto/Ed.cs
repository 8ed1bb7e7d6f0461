// Stand-in for the code-editor control (Ed.Eto): an Eto control that holds a code's text,
// language, read-only flag, caret, selection and a marked line, with change events. The editing
// logic (go to, find, fold, case transforms, clipboard) is not here; the text console shows the
// text as numbered lines whose gutter can be clicked.
using global::Eto.Drawing;
using global::Eto.Forms;
using global::Eto.Wpf;

namespace Ed.Eto;

public enum BuiltInTheme
{
    Light,
    Dark,
}

public class GutterClickedEventArgs : EventArgs
{
    public GutterClickedEventArgs(int line) => Line = line;

    /// <summary>
    /// The clicked line, from 1.
    /// </summary>
    public int Line { get; }
}

/// <summary>
/// The editor control. Lines and columns count from 1; a selection runs from its start to its end
/// (equal when nothing is selected).
/// </summary>
public class Ed : Drawable, IConsoleView
{
    private string _text;
    private bool _readOnly;
    private (int Line, int Column) _caret = (1, 1);
    private (int Line, int Column) _selectionStart = (1, 1);
    private (int Line, int Column) _selectionEnd = (1, 1);
    private bool _initialized;

    /// <summary>
    /// The arguments after the tab size are the control's display switches (not kept here).
    /// </summary>
    public Ed(string languageId, string text, bool readOnly, int tabSize, bool wordWrap, string fontFamily, short? fontSize,
        bool lineNumbers, bool folding, bool miniMap, string placeholder, bool contextMenu)
    {
        LanguageId = languageId;
        _text = text ?? string.Empty;
        _readOnly = readOnly;
        TabSize = tabSize;
        FontFamily = fontFamily;
        if (fontSize is { } size)
            FontSize = size;
    }

    /// <summary>
    /// Raised once, when the control is first loaded in a shown window.
    /// </summary>
    public event EventHandler EditorInitialized;

    public event EventHandler TextChanged;
    public event EventHandler CaretChanged;
    public event EventHandler SelectionChanged;
    public event EventHandler<GutterClickedEventArgs> GutterClicked;

    public string LanguageId { get; set; }
    public BuiltInTheme Theme { get; set; }
    public string FontFamily { get; set; }
    public short FontSize { get; set; } = 12;
    public int TabSize { get; set; }

    public string Text
    {
        get => _text;
        set
        {
            value ??= string.Empty;
            if (_text == value)
                return;
            _text = value;
            _caret = Clamp(_caret);
            _selectionStart = Clamp(_selectionStart);
            _selectionEnd = Clamp(_selectionEnd);
            TextChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public bool ReadOnly
    {
        get => _readOnly;
        set
        {
            _readOnly = value;
            Invalidate();
        }
    }

    private string[] Lines => _text.Replace("\r\n", "\n").Split('\n');

    public (int Line, int Column) Caret
    {
        get => _caret;
        set
        {
            value = Clamp(value);
            if (_caret == value)
                return;
            _caret = value;
            CaretChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public (int Line, int Column) SelectionStart => _selectionStart;
    public (int Line, int Column) SelectionEnd => _selectionEnd;
    public bool HasSelection => _selectionStart != _selectionEnd;

    /// <summary>
    /// The text between the selection's start and end.
    /// </summary>
    public string SelectedText
    {
        get
        {
            var (a, b) = Ordered(_selectionStart, _selectionEnd);
            return _text[OffsetOf(a)..OffsetOf(b)];
        }
    }

    /// <summary>
    /// The marked line (paused at, or failed at), 0 when none; an error mark has a message.
    /// </summary>
    public int MarkedLine { get; private set; }
    public bool MarkedLineIsError { get; private set; }
    public string MarkedLineMessage { get; private set; }

    public void Select((int Line, int Column) start, (int Line, int Column) end)
    {
        start = Clamp(start);
        end = Clamp(end);
        if (_selectionStart == start && _selectionEnd == end)
            return;
        _selectionStart = start;
        _selectionEnd = end;
        SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    public void MarkLine(int line, bool isError, string message)
    {
        MarkedLine = Math.Max(0, line);
        MarkedLineIsError = isError;
        MarkedLineMessage = message;
        Invalidate();
    }

    public void ClearMarkedLine() => MarkLine(0, false, null);

    private Dictionary<int, bool> _breakpoints = new();

    /// <summary>
    /// The lines whose gutter shows a breakpoint, enabled or not.
    /// </summary>
    public void SetBreakpoints(IEnumerable<(int Line, bool Enabled)> breakpoints)
    {
        _breakpoints = breakpoints.GroupBy(b => b.Line).ToDictionary(g => g.Key, g => g.First().Enabled);
        Invalidate();
    }

    /// <summary>
    /// The offset in the text of a line and column.
    /// </summary>
    private int OffsetOf((int Line, int Column) position)
    {
        position = Clamp(position);
        var start = 0;
        for (var line = 1; line < position.Line; line++)
            start = _text.IndexOf('\n', start) + 1;
        return start + position.Column - 1;
    }

    public Task SetTextAsync(string text)
    {
        Text = text;
        return Task.CompletedTask;
    }

    public Task SetThemeBackgroundColorAsync(string hexColor)
    {
        if (Color.TryParse(hexColor, out var color))
        {
            BackgroundColor = color;
        }
        return Task.CompletedTask;
    }

    public Task ResetThemeBackgroundColorAsync()
    {
        BackgroundColor = Colors.Transparent;
        return Task.CompletedTask;
    }

    protected override void OnLoadComplete(EventArgs e)
    {
        base.OnLoadComplete(e);
        if (_initialized)
            return;
        _initialized = true;
        EditorInitialized?.Invoke(this, EventArgs.Empty);
    }

    protected virtual void OnGutterClicked(int line) => GutterClicked?.Invoke(this, new GutterClickedEventArgs(line));

    private (int Line, int Column) Clamp((int Line, int Column) position)
    {
        var lines = Lines;
        var line = Math.Clamp(position.Line, 1, lines.Length);
        return (line, Math.Clamp(position.Column, 1, lines[line - 1].Length + 1));
    }

    private static ((int Line, int Column), (int Line, int Column)) Ordered((int Line, int Column) a, (int Line, int Column) b) =>
        a.Line < b.Line || (a.Line == b.Line && a.Column <= b.Column) ? (a, b) : (b, a);

    /// <summary>
    /// The console shows the language and state, a field holding the whole text, and a line per
    /// text line (caret line marked >, the marked line with its mark) whose click is a click on
    /// the line's gutter.
    /// </summary>
    IEnumerable<ConsoleItem> IConsoleView.ConsoleItems
    {
        get
        {
            var state = $"editor: {LanguageId}{(ReadOnly ? " (read-only)" : "")}, caret {_caret.Line}:{_caret.Column}";
            if (HasSelection)
                state += $", selection {_selectionStart.Line}:{_selectionStart.Column}-{_selectionEnd.Line}:{_selectionEnd.Column}";
            if (ReadOnly)
                yield return new ConsoleItem(state);
            else
                yield return new ConsoleItem(state, setText: t => Text = t);

            var lines = Lines;
            var width = lines.Length.ToString().Length;
            for (var i = 0; i < lines.Length; i++)
            {
                var line = i + 1;
                var mark = line == MarkedLine
                    ? MarkedLineIsError ? $"   <- error{(string.IsNullOrEmpty(MarkedLineMessage) ? "" : ": " + MarkedLineMessage)}" : "   <- paused"
                    : "";
                if (_breakpoints.TryGetValue(line, out var enabled))
                    mark = (enabled ? "   (breakpoint)" : "   (breakpoint, disabled)") + mark;
                yield return new ConsoleItem($"{(line == _caret.Line ? ">" : " ")}{line.ToString().PadLeft(width)} | {lines[i]}{mark}",
                    () => OnGutterClicked(line), indent: 1);
            }
        }
    }
}
