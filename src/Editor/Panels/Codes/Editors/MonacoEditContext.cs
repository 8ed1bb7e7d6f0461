/*
 * Binds one Code to an editor control and keeps the two in step: text edits flow both ways under a
 * guard flag, read-only state and breakpoints flow from the code to the control, and gutter clicks
 * flow back as breakpoint changes. Editing commands read the code's text, compute a new string and
 * write it back through SetText, which the change handler then copies into the control. Folding
 * state lives here as a set of block start lines that is recomputed from the text and sent whole
 * to the control on every change. Dispose must be called to detach the handlers the constructor
 * attaches.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Text;

namespace RhinoCodeEditor.Editor.Panels.Codes.Editors;

/// <summary>
/// Hosts one code in the editor control. The control holds the text, caret, selection and marked
/// line; this context keeps it and the code's text in step, and does the editing: go to, find,
/// case transforms, indentation, folding, the paused or failed line and the Markdown preview.
/// </summary>
internal sealed class MonacoEditContext : ICodeEditContext, IEditContextPreview
{
    /// <summary>
    /// Built once and shared by every context; the advanced extensions give headings generated ids,
    /// among other things.
    /// </summary>
    private static readonly Markdig.MarkdownPipeline s_markdown = Markdig.MarkdownExtensions.UseAdvancedExtensions(new Markdig.MarkdownPipelineBuilder()).Build();

    /// <summary>
    /// Both patterns accept #region, // #region and # region after leading white space, in any
    /// letter case.
    /// </summary>
    private static readonly Regex s_regionStart = new(@"^\s*(#region\b|//\s*#region\b|#\s*region\b)", RegexOptions.IgnoreCase);
    private static readonly Regex s_regionEnd = new(@"^\s*(#endregion\b|//\s*#endregion\b|#\s*endregion\b)", RegexOptions.IgnoreCase);

    private readonly Ed.Eto.Ed _editor;
    /// <summary>
    /// First lines (1-based) of the folded blocks; every fold change sends the whole set to the
    /// control.
    /// </summary>
    private readonly HashSet<int> _foldedLines = new();
    private EditorOptions _options;
    /// <summary>
    /// The criteria of the last Find, reused by GotoFind.
    /// </summary>
    private TextSearchCriteria _findCriteria;
    /// <summary>
    /// Set while one side's text is being copied to the other, so the change event that copy raises
    /// does not copy it back.
    /// </summary>
    private bool _syncing;

    public MonacoEditContext(EditorIdentity identity, Code code, EditorOptions options, EditorTheme theme)
    {
        Identity = identity;
        Code = code;
        _options = options;

        // A code without a language spec opens as plain text; the control starts read-only when
        // the code's text is.
        _editor = new Ed.Eto.Ed(code.LanguageSpec?.Id ?? "text", code.Text, code.Text.IsReadOnly, 4, false, null, null, true, true, false, string.Empty, true);
        // Theme and options are applied before the handlers are attached; SetOptions also marks
        // the first error line.
        SetTheme(theme);
        SetOptions(options);

        _editor.TextChanged += OnEditorTextChanged;
        Code.Text.Changed += OnCodeTextChanged;
        Code.Text.ReadOnlySet += OnCodeReadOnlySet;
        _editor.GutterClicked += OnGutterClicked;
        Code.DebugControlsSet += OnCodeDebugControlsSet;
        // Subscribes to the current breakpoint set and draws it in the gutter at once.
        WatchBreakpoints(Code.DebugControls, true);
    }

    public EditorIdentity Identity { get; }

    public Code Code { get; }

    /// <summary>
    /// The first lines of the folded blocks.
    /// </summary>
    public IEnumerable<int> FoldedLines => _foldedLines.OrderBy(l => l);

    public event EditContextHandler<EditorContextMenuEventArgs> ContextMenu;
    public event EditContextHandler<EditorContextOpenCodeArgs> OpenCode;
    public event EditContextHandler<EditorContextErrorExpandedArgs> ErrorExpanded;

    /// <summary>
    /// Returns the control itself when it is a TWidget, otherwise default.
    /// </summary>
    public TWidget GetWidget<TWidget>() => _editor is TWidget widget ? widget : default;

    /// <summary>
    /// True unless a Markdown code shows its rendered preview.
    /// </summary>
    public bool IsEditing => _editor.PreviewHtml is null;

    public void Edit() => _editor.PreviewHtml = null;

    public void Preview()
    {
        // Only Markdown codes get a preview; for other codes this does nothing and IsEditing stays
        // true.
        if (LanguageSpec.Markdown.Matches(Code.LanguageSpec))
            _editor.PreviewHtml = Markdig.Markdown.ToHtml(Code.Text.ToString(), s_markdown);
    }

    /// <summary>
    /// Keeps the options and hands the display and assistance switches to the control.
    /// </summary>
    public void SetOptions(EditorOptions options)
    {
        _options = options;
        // A null options object or member falls back switch by switch: on for line numbers, the
        // completions and diagnostics, off for white space and minimap.
        _editor.LineNumbers = options?.LineNumbers ?? true;
        _editor.WhiteSpaces = options?.WhiteSpaces ?? false;
        _editor.MiniMap = options?.MiniMap ?? false;
        _editor.Completion = options?.Completion ?? true;
        _editor.WordBasedCompletion = options?.CompleteOptions?.WordBased ?? true;
        _editor.NestedCompletion = options?.CompleteOptions?.Nested ?? true;
        _editor.SnippetCompletion = options?.CompleteOptions?.Snippets ?? true;
        _editor.Diagnostics = options?.Diagnostics ?? true;
        // Re-marked at once, so turning diagnostics off clears the error line and turning them on
        // shows it.
        Diagnose();
        _editor.Invalidate();
    }

    public void SetReadOnly(bool readOnly) => _editor.ReadOnly = readOnly;

    public void SetTheme(EditorTheme theme)
    {
        // Only a Dark appearance picks the dark theme; a null theme or any other appearance gives
        // the light one.
        _editor.Theme = theme?.Appearance == Appearance.Dark ? Ed.Eto.BuiltInTheme.Dark : Ed.Eto.BuiltInTheme.Light;
        if (theme?.Font is Font font)
        {
            _editor.FontFamily = font.Family;
            // The size goes through Convert.ToInt16, which rounds to the nearest whole number; 10f
            // gives 10.
            _editor.FontSize = Convert.ToInt16(font.Size);
        }
    }

    /// <summary>
    /// Marks the line of the code's first error, unless diagnostics are off.
    /// </summary>
    public void Diagnose()
    {
        // Only an explicit false turns diagnostics off, so null options count as on; only errors
        // that carry a reference can be marked.
        var error = _options?.Diagnostics == false ? null : Code.Diagnostics.FirstOrDefault(d => d.Severity == DiagnosticSeverity.Error && d.HasReference);
        // With no error the mark is cleared only if it is an error mark, so a paused line set by
        // Break stays.
        if (error is not null)
            _editor.MarkLine(error.Reference.Position.Line, true, error.Message);
        else if (_editor.MarkedLineIsError)
            _editor.ClearMarkedLine();
    }

    /// <summary>
    /// Selects the first match after the caret, or the first match of the text.
    /// </summary>
    public Task Find(TextSearchCriteria criteria)
    {
        _findCriteria = criteria;
        var matches = Code.Text.Search(criteria).ToArray();
        var caret = GetCaret();
        // Matches after the caret come first; with none the search wraps to the first match, and
        // with no match at all the selection stays as it was.
        var match = matches.FirstOrDefault(m => m.Position > caret) ?? matches.FirstOrDefault();
        if (match is not null)
            SelectMatch(match.Position, match.Text);
        return Task.CompletedTask;
    }

    public Task Goto(TextPosition position)
    {
        _editor.Caret = (position.Line, position.Column);
        // An empty selection at the caret clears any previous selection.
        _editor.Select(_editor.Caret, _editor.Caret);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Goes to a match of the criteria last given to Find and selects the searched text there.
    /// </summary>
    public Task GotoFind(TextPosition position)
    {
        // Without an earlier Find the current selection is searched for; if no match sits exactly
        // at the position, only the caret moves there.
        var match = Code.Text.Search(_findCriteria ?? new TextSearchCriteria(GetSelectedText(), true)).FirstOrDefault(m => m.Position == position);
        if (match is not null)
            SelectMatch(match.Position, match.Text);
        else
            Goto(position);
        return Task.CompletedTask;
    }

    public Task<TextPosition> GetPosition() => Task.FromResult(GetCaret());

    public Task<string> GetSelected() => Task.FromResult(GetSelectedText());

    public Task TransformSelectedToCase(TextCasing casing)
    {
        // Nothing happens on a read-only control or an empty selection.
        if (_editor.ReadOnly || !_editor.HasSelection)
            return Task.CompletedTask;

        ReplaceSelection(ToCase(_editor.SelectedText, casing));
        return Task.CompletedTask;
    }

    public Task Break(TextPosition position)
    {
        // False marks a non-error line, which Diagnose leaves alone; BreakWithException marks an
        // error line with the message instead.
        _editor.MarkLine(position.Line, false, null);
        return Goto(position);
    }

    public Task BreakWithException(TextPosition position, string message, string details)
    {
        _editor.MarkLine(position.Line, true, message);
        return Goto(position);
    }

    public Task ClearBreak()
    {
        _editor.ClearMarkedLine();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Every block start is folded, at all depths.
    /// </summary>
    public Task FoldAll() => Fold(Blocks().Select(b => b.Start));

    public Task UnfoldAll()
    {
        _foldedLines.Clear();
        // The control always receives the full set, not a difference.
        _editor.FoldedLines = _foldedLines.ToArray();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Folds the blocks that start at that depth of indentation (1 is the outermost).
    /// </summary>
    public Task FoldLevel(int level) => Fold(Blocks().Where(b => b.Level == level).Select(b => b.Start));

    public Task UnfoldLevel(int level)
    {
        // Blocks are found again from the current text, so only starts that are still blocks at
        // that level are unfolded.
        foreach (var block in Blocks().Where(b => b.Level == level))
            _foldedLines.Remove(block.Start);
        _editor.FoldedLines = _foldedLines.ToArray();
        return Task.CompletedTask;
    }

    public Task FoldRegions() => Fold(Regions());

    public Task UnfoldRegions()
    {
        foreach (var start in Regions())
            _foldedLines.Remove(start);
        _editor.FoldedLines = _foldedLines.ToArray();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Formats the code with its language's formatter.
    /// </summary>
    public Task Format()
    {
        // Needs a language whose support reports CanFormat; otherwise
        // LanguageFeatureNotSupportedException is thrown for the caller to report.
        if (Code.Language?.Support is not { Capabilities.CanFormat: true } support)
            throw new LanguageFeatureNotSupportedException("Format");

        // Spaces are used unless the options turn WhiteSpaceIndent off; SetText leaves a read-only
        // text unchanged.
        SetText(support.Format(Code.Text, new FormatOptions { IndentWithSpaces = _options?.WhiteSpaceIndent ?? true }));
        return Task.CompletedTask;
    }

    /// <summary>
    /// Re-indents every line with spaces or with tabs, a tab standing for the tab size.
    /// </summary>
    public Task Format(FormatOptions options)
    {
        // A tab size below 1 counts as 1, which keeps the divisions below from dividing by zero.
        var tab = Math.Max(1, _editor.TabSize);
        var lines = Code.Text.ToString().Split('\n').Select(line =>
        {
            var body = line.TrimStart(' ', '\t');
            var width = 0;
            foreach (var c in line[..(line.Length - body.Length)])
                width = c == '\t' ? (width / tab + 1) * tab : width + 1;
            // Width 4 becomes four spaces, or one tab and no spaces; width 6 becomes one tab and
            // two spaces. Lines are split on \n only, so a \r stays at the end of its line.
            var indent = options.IndentWithSpaces
                ? new string(' ', width)
                : new string('\t', width / tab) + new string(' ', width % tab);
            return indent + body;
        });
        SetText(string.Join('\n', lines));
        return Task.CompletedTask;
    }

    public void Dispose()
    {
        // Detaches the same handlers the constructor attached, including the breakpoint set's,
        // before disposing the control.
        _editor.TextChanged -= OnEditorTextChanged;
        Code.Text.Changed -= OnCodeTextChanged;
        Code.Text.ReadOnlySet -= OnCodeReadOnlySet;
        _editor.GutterClicked -= OnGutterClicked;
        Code.DebugControlsSet -= OnCodeDebugControlsSet;
        WatchBreakpoints(Code.DebugControls, false);
        _editor.Dispose();
    }

    private TextPosition GetCaret() => new(_editor.Caret.Line, _editor.Caret.Column);

    private string GetSelectedText() => _editor.HasSelection ? _editor.SelectedText : string.Empty;

    private void SelectMatch(TextPosition position, string text)
    {
        // A single-line match ends at its start column plus its length; a multi-line match ends on
        // its last line, one column past that line's text.
        var lines = text.Split('\n');
        var end = lines.Length == 1
            ? (position.Line, position.Column + text.Length)
            : (position.Line + lines.Length - 1, lines[^1].Length + 1);
        _editor.Select((position.Line, position.Column), end);
        _editor.Caret = end;
    }

    private void ReplaceSelection(string replacement)
    {
        var text = Code.Text.ToString();
        // The control's selection positions become string offsets, and the ends are swapped if the
        // selection runs backwards.
        var start = OffsetOf(text, _editor.SelectionStart);
        var end = OffsetOf(text, _editor.SelectionEnd);
        if (start > end)
            (start, end) = (end, start);
        SetText(text[..start] + replacement + text[end..]);
    }

    private static int OffsetOf(string text, (int Line, int Column) position)
    {
        var offset = 0;
        for (var line = 1; line < position.Line && offset >= 0; line++)
            offset = text.IndexOf('\n', offset) + 1;
        return Math.Min(text.Length, Math.Max(0, offset) + position.Column - 1);
    }

    private void SetText(string text)
    {
        // Edits to a read-only code are dropped here, so every editing command that writes through
        // SetText does nothing on one.
        if (!Code.Text.IsReadOnly)
            Code.Text.Set(text);
    }

    private static string ToCase(string text, TextCasing casing)
    {
        // Words are split at case changes, and other characters are dropped: "my VAR" gives my and
        // var, so Snake gives my_var and Camel myVar, while Lower, Upper and Title keep the
        // spaces.
        var words = Regex.Matches(text, @"[A-Z]?[a-z0-9]+|[A-Z]+(?![a-z])").Select(m => m.Value.ToLowerInvariant()).ToArray();
        var textInfo = CultureInfo.InvariantCulture.TextInfo;
        return casing switch
        {
            TextCasing.Lower => text.ToLowerInvariant(),
            TextCasing.Upper => text.ToUpperInvariant(),
            TextCasing.Title => textInfo.ToTitleCase(text.ToLowerInvariant()),
            TextCasing.Snake => string.Join('_', words),
            TextCasing.Camel => string.Concat(words.Select((w, i) => i == 0 ? w : textInfo.ToTitleCase(w))),
            _ => text,
        };
    }

    private Task Fold(IEnumerable<int> starts)
    {
        foreach (var start in starts)
            _foldedLines.Add(start);
        _editor.FoldedLines = _foldedLines.ToArray();
        return Task.CompletedTask;
    }

    /// <summary>
    /// The blocks of the text: a line followed by more indented lines, with its depth.
    /// </summary>
    private IEnumerable<(int Start, int Level)> Blocks()
    {
        // Indent counts leading white-space characters, a tab as one; blank lines get -1 and are
        // skipped.
        var lines = Code.Text.ToString().Split('\n');
        var indents = lines.Select(l => string.IsNullOrWhiteSpace(l) ? -1 : l.Length - l.TrimStart().Length).ToArray();
        var open = new Stack<int>();
        for (var i = 0; i < lines.Length; i++)
        {
            if (indents[i] < 0)
                continue;
            // Pops the indents of earlier lines that this line is not deeper than; what stays are
            // its enclosing lines, whose count gives its depth.
            while (open.Count > 0 && open.Peek() >= indents[i])
                open.Pop();
            var next = Array.FindIndex(indents, i + 1, n => n >= 0);
            // A line opens a block when the next non-blank line is deeper: "class A:", "    def
            // f(self):", "        return 1" yield (1, 1) and (2, 2).
            if (next > 0 && indents[next] > indents[i])
                yield return (i + 1, open.Count + 1);
            open.Push(indents[i]);
        }
    }

    /// <summary>
    /// The first lines of the #region blocks that have an #endregion.
    /// </summary>
    private IEnumerable<int> Regions()
    {
        // A stack pairs each #endregion with the latest open #region, so nested regions work; an
        // unmatched end is ignored and an unmatched start never yields.
        var open = new Stack<int>();
        var lines = Code.Text.ToString().Split('\n');
        for (var i = 0; i < lines.Length; i++)
        {
            if (s_regionStart.IsMatch(lines[i]))
                open.Push(i + 1);
            else if (s_regionEnd.IsMatch(lines[i]) && open.Count > 0)
                yield return open.Pop();
        }
    }

    private void OnEditorTextChanged(object sender, EventArgs e)
    {
        // Edits typed in the control go to the code's text; the flag stops the resulting code
        // change event from writing them back.
        if (_syncing)
            return;
        _syncing = true;
        try { SetText(_editor.Text); }
        finally { _syncing = false; }
    }

    private void OnCodeTextChanged(Code code, Code.TextChangedArgs args)
    {
        if (_syncing)
            return;
        _syncing = true;
        try { _editor.Text = code.Text; }
        finally { _syncing = false; }
    }

    /// <summary>
    /// Copies the code's read-only state onto the control.
    /// </summary>
    private void OnCodeReadOnlySet(Code code, Code.TextReadOnlySetEventArgs args) => _editor.ReadOnly = code.Text.IsReadOnly;

    /// <summary>
    /// A click in the gutter sets a breakpoint at the line, or removes the one there.
    /// </summary>
    private void OnGutterClicked(object sender, Ed.Eto.GutterClickedEventArgs e)
    {
        // Needs debug controls, a language that can trace and a code Uri for the breakpoint
        // reference; otherwise the click is ignored.
        if (!Code.HasDebugControls || Code.Language?.Capabilities.CanTrace != true || Code.Uri is null)
            return;
        var breakpoints = Code.DebugControls.Breakpoints;
        // Every breakpoint of this code on the clicked line is removed; a new one at column 1 is
        // added only when there was none.
        var existing = breakpoints.WhereReferences(Code).Where(b => b.Reference.Position.Line == e.Line).ToArray();
        if (existing.Length > 0)
            breakpoints.Remove(existing);
        else
            breakpoints.Add(new[] { new CodeReferenceBreakpoint(new CodeReference(Code.Uri, new TextPosition(e.Line, 1))) });
    }

    private void OnCodeDebugControlsSet(Code code, Code.DebugControlsSetEventArgs e)
    {
        // The old set is unsubscribed before the new one is watched, so changes to the old set no
        // longer redraw this gutter.
        WatchBreakpoints(e.Previous, false);
        WatchBreakpoints(code.DebugControls, true);
    }

    private void WatchBreakpoints(IDebugControls controls, bool watch)
    {
        if (controls is null)
            return;
        if (watch)
        {
            controls.Breakpoints.Changed += OnBreakpointsChanged;
            // Called once on subscribing so the gutter shows the set's current state.
            OnBreakpointsChanged(controls.Breakpoints);
        }
        else
            controls.Breakpoints.Changed -= OnBreakpointsChanged;
    }

    /// <summary>
    /// The gutter shows the code's breakpoints, enabled or not.
    /// </summary>
    private void OnBreakpointsChanged(DebugBreakpointSet breakpoints) =>
        _editor.SetBreakpoints(breakpoints.WhereReferences(Code).Select(b => (b.Reference.Position.Line, b.IsActive)));
}
