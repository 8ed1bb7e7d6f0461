// Stand-in for the code-editor control (Ed.Eto): an Eto control that holds a code's text,
// language, read-only flag, caret, selection, a marked line, its display switches, the folded
// lines and a rendered preview, with change events; it cuts, copies and pastes through Eto's
// clipboard. The other editing logic (go to, find, fold, case transforms) is not here; the text
// console shows the text as numbered lines whose gutter can be clicked.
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
    private IReadOnlyCollection<int> _foldedLines = [];

    /// <summary>
    /// The arguments after the tab size are the control's display switches; those the console
    /// shows are kept.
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
        LineNumbers = lineNumbers;
        MiniMap = miniMap;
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

    // Display and assistance switches: the console shows those that are not at their usual value.
    public bool LineNumbers { get; set; } = true;
    public bool WhiteSpaces { get; set; }
    public bool MiniMap { get; set; }
    public bool Completion { get; set; } = true;
    public bool WordBasedCompletion { get; set; } = true;
    public bool NestedCompletion { get; set; } = true;
    public bool SnippetCompletion { get; set; } = true;
    public bool Diagnostics { get; set; } = true;

    /// <summary>
    /// The first lines of the folded blocks: a #region line hides the lines down to its
    /// #endregion, any other line the more indented (or blank) lines below it.
    /// </summary>
    public IReadOnlyCollection<int> FoldedLines
    {
        get => _foldedLines;
        set
        {
            _foldedLines = value ?? [];
            Invalidate();
        }
    }

    /// <summary>
    /// The rendered document (HTML) shown instead of the text, or null while editing.
    /// </summary>
    public string PreviewHtml { get; set; }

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

    public void SelectAll()
    {
        var lines = Lines;
        Select((1, 1), (lines.Length, lines[^1].Length + 1));
    }

    /// <summary>
    /// Copies the selected text to the clipboard.
    /// </summary>
    public void Copy()
    {
        if (HasSelection)
            new Clipboard().Text = SelectedText;
    }

    /// <summary>
    /// Copies the selected text to the clipboard and removes it.
    /// </summary>
    public void Cut()
    {
        if (_readOnly || !HasSelection)
            return;
        Copy();
        ReplaceSelection(string.Empty);
    }

    /// <summary>
    /// Puts the clipboard's text in place of the selection, or at the caret.
    /// </summary>
    public void Paste()
    {
        var text = new Clipboard().Text;
        if (_readOnly || text is null)
            return;
        if (!HasSelection)
            _selectionStart = _selectionEnd = _caret;
        ReplaceSelection(text);
    }

    private void ReplaceSelection(string replacement)
    {
        var (a, b) = Ordered(_selectionStart, _selectionEnd);
        var start = OffsetOf(a);
        var before = _text[..start] + replacement;
        _text = before + _text[OffsetOf(b)..];
        var lines = before.Split('\n');
        _caret = _selectionStart = _selectionEnd = (lines.Length, lines[^1].Length + 1);
        TextChanged?.Invoke(this, EventArgs.Empty);
        CaretChanged?.Invoke(this, EventArgs.Empty);
        SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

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

    /// <summary>
    /// The last line hidden by folding the block that starts at the line.
    /// </summary>
    private static int FoldEnd(string[] lines, int line)
    {
        static bool IsRegion(string text, string word) =>
            System.Text.RegularExpressions.Regex.IsMatch(text, @"^\s*(//\s*)?#\s*" + word + @"\b", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        var start = lines[line - 1];
        if (IsRegion(start, "region"))
        {
            var depth = 0;
            for (var i = line; i < lines.Length; i++)
            {
                if (IsRegion(lines[i], "region"))
                    depth++;
                else if (IsRegion(lines[i], "endregion") && depth-- == 0)
                    return i + 1;
            }
            return line;
        }
        int Indent(string text) => text.Length - text.TrimStart().Length;
        var end = line;
        for (var i = line; i < lines.Length; i++)
        {
            if (string.IsNullOrWhiteSpace(lines[i]))
                continue;
            if (Indent(lines[i]) <= Indent(start))
                break;
            end = i + 1;
        }
        return end;
    }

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
            if (PreviewHtml is not null)
            {
                yield return new ConsoleItem($"editor: {LanguageId} preview");
                foreach (var html in PreviewHtml.TrimEnd().Split('\n'))
                    yield return new ConsoleItem("| " + html, indent: 1);
                yield break;
            }

            var state = $"editor: {LanguageId}{(ReadOnly ? " (read-only)" : "")}, caret {_caret.Line}:{_caret.Column}";
            if (HasSelection)
                state += $", selection {_selectionStart.Line}:{_selectionStart.Column}-{_selectionEnd.Line}:{_selectionEnd.Column}";
            var switches = new (bool Shown, string Name)[]
            {
                (!LineNumbers, "no line numbers"), (WhiteSpaces, "white space shown"), (MiniMap, "minimap"),
                (!Completion, "no completion"), (!WordBasedCompletion, "no word-based completion"),
                (!NestedCompletion, "no nested completion"), (!SnippetCompletion, "no snippet completion"),
                (!Diagnostics, "no diagnostics"),
            };
            foreach (var (shown, name) in switches)
                if (shown)
                    state += ", " + name;
            if (ReadOnly)
                yield return new ConsoleItem(state);
            else
                yield return new ConsoleItem(state, setText: t => Text = t);

            var lines = Lines;
            var width = lines.Length.ToString().Length;
            var hiddenTo = 0;
            for (var i = 0; i < lines.Length; i++)
            {
                var line = i + 1;
                if (line <= hiddenTo)
                    continue;
                var folded = _foldedLines.Contains(line) ? FoldEnd(lines, line) : line;
                if (folded > line)
                    hiddenTo = folded;
                var mark = line == MarkedLine
                    ? MarkedLineIsError ? $"   <- error{(string.IsNullOrEmpty(MarkedLineMessage) ? "" : ": " + MarkedLineMessage)}" : "   <- paused"
                    : "";
                if (_breakpoints.TryGetValue(line, out var enabled))
                    mark = (enabled ? "   (breakpoint)" : "   (breakpoint, disabled)") + mark;
                var number = LineNumbers ? line.ToString().PadLeft(width) : "";
                var shown = WhiteSpaces ? lines[i].Replace(' ', '·').Replace("\t", "→   ") : lines[i];
                var fold = folded > line ? $" ... ({folded - line} lines folded)" : "";
                yield return new ConsoleItem($"{(line == _caret.Line ? ">" : " ")}{number} | {shown}{fold}{mark}",
                    () => OnGutterClicked(line), indent: 1);
            }
        }
    }
}
