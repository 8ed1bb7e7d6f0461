/*
 * Drives a CodeEditor through command ids and checks the code's text, the active control, the
 * clipboard and the text that HeadlessConsole renders of the screen. Each test opens a file
 * written by TestEditor, triggers commands on the UI thread through Trigger, then asserts. Screen
 * lines show a line number, a '|' and the text, with '>' marking the caret line, folds summed up
 * as "... (n lines folded)" and spaces as '·' when white space is shown.
 */
using System.Reflection;
using Eto.Forms;
using Eto.Wpf;
using Rhino.Runtime.Code;
using RhinoCodeEditor.Editor;
using RhinoCodeEditor.Editor.Commands;
using Xunit;

namespace RhinoCodeEditor.Tests;

/// <summary>
/// The editing jobs: command ids handed to the editor act on the active script in its
/// editor control, and the screen follows.
/// </summary>
public class EditingJobsTests
{
    [Fact]
    public void UndoAndRedoStepThroughReplaceAllAndAreDisabledWithAnEmptyStack()
    {
        var editor = TestEditor.Open(TestEditor.WriteFile("a.py", "foo = 1\nprint(foo)\n"));
        var undo = Command<UndoLastCodeActionCommand>(editor);
        // A freshly opened file has nothing to undo, so the command starts disabled.
        Assert.False(undo.Enabled);

        Trigger(editor, "editor.findReplace");
        HeadlessConsole.Set("Search", "foo");
        // The search box applies its text after a delay, so the test waits for the match list
        // before replacing.
        WaitFor(() => HeadlessConsole.Screen().Contains("1:1 foo"));
        HeadlessConsole.Set("Replace", "bar");
        Trigger(editor, "editor.replaceAll");
        Assert.Equal("bar = 1\nprint(bar)\n", editor.ActiveCode.Text.ToString());
        Assert.True(undo.Enabled);

        // One replace-all is one undo step: a single undo restores both lines and empties the
        // stack again.
        Trigger(editor, "editor.undoLastCodeAction");
        Assert.Equal("foo = 1\nprint(foo)\n", editor.ActiveCode.Text.ToString());
        Assert.Contains("| print(foo)", HeadlessConsole.Screen());
        Assert.False(undo.Enabled);

        Trigger(editor, "editor.redoLastCodeAction");
        Assert.Equal("bar = 1\nprint(bar)\n", editor.ActiveCode.Text.ToString());
        Assert.Contains("| print(bar)", HeadlessConsole.Screen());
    }

    [Fact]
    public void CopyPasteDuplicatesASelectedLineAndCutRemovesIt()
    {
        var editor = TestEditor.Open(TestEditor.WriteFile("a.py", "one\ntwo\n"));
        var ed = ActiveEd();

        // Selecting from (1,1) to (2,1) takes line one with its newline, so the clipboard gets
        // "one\n".
        HeadlessConsole.Run(() => ed.Select((1, 1), (2, 1)));
        Trigger(editor, "editor.copySelected");
        Assert.Equal("one\n", HeadlessConsole.Run(() => new Clipboard().Text));
        HeadlessConsole.Run(() => ed.Select((3, 1), (3, 1)));
        HeadlessConsole.Run(() => ed.Caret = (3, 1));
        Trigger(editor, "editor.pasteClipboard");
        Assert.Equal("one\ntwo\none\n", editor.ActiveCode.Text.ToString());

        // In "one\ntwo\none\n" this spans "two\n", which is cut and lands on the clipboard.
        HeadlessConsole.Run(() => ed.Select((2, 1), (3, 1)));
        Trigger(editor, "editor.cutSelected");
        Assert.Equal("one\none\n", editor.ActiveCode.Text.ToString());
        Assert.Equal("two\n", HeadlessConsole.Run(() => new Clipboard().Text));

        // Select all followed by copy puts the whole text on the clipboard.
        Trigger(editor, "editor.selectAll");
        Trigger(editor, "editor.copySelected");
        Assert.Equal("one\none\n", HeadlessConsole.Run(() => new Clipboard().Text));
    }

    [Fact]
    public void GoToPutsTheCaretAtLineAndColumnAndShowsTheUsageHintForText()
    {
        var lines = string.Concat(Enumerable.Range(1, 15).Select(i => $"x{i} = {i}\n"));
        var editor = TestEditor.Open(TestEditor.WriteFile("a.py", lines));

        Trigger(editor, "editor.gotoCodeLine");
        // Text that is not a number leaves the caret where it is and shows the usage hint.
        HeadlessConsole.Set("Type to search", "abc");
        Assert.Contains("label: Enter line or line:column number e.g. (12 or 12:20)", HeadlessConsole.Screen());
        HeadlessConsole.Set("Type to search", "12:5\n");

        Assert.Equal((12, 5), ActiveEd().Caret);
        Assert.Contains(">12 | x12 = 12", HeadlessConsole.Screen());
    }

    [Fact]
    public void FormatRewritesCSharpAndReportsALanguageWithoutAFormatter()
    {
        var editor = TestEditor.Open(TestEditor.WriteFile("a.cs", "class A{void F(){int x=1;}}\n"));

        Trigger(editor, "editor.formatCode");
        var text = editor.ActiveCode.Text.ToString();
        Assert.Contains("int x = 1;", text);
        // After the final newline is trimmed a line break must remain, so the formatter split the
        // one-line class.
        Assert.Contains("\n", text.TrimEnd());

        editor = TestEditor.Open(TestEditor.WriteFile("notes.md", "# Notes\n"));
        Trigger(editor, "editor.formatCode");
        // Markdown has no formatter, so the command reports this on screen instead of changing the
        // text.
        Assert.Contains("Language does not support formatting", HeadlessConsole.Screen());
    }

    [Fact]
    public void ConvertIndentationReindentsTheWholeScript()
    {
        var editor = TestEditor.Open(TestEditor.WriteFile("a.py", "def f():\n\tif x:\n\t\treturn 1\n"));

        // Each tab becomes four spaces, per indentation level.
        Trigger(editor, "editor.convertIndentToSpaces");
        Assert.Equal("def f():\n    if x:\n        return 1\n", editor.ActiveCode.Text.ToString());
        Assert.Contains("|         return 1", HeadlessConsole.Screen());

        // Converting back restores the tabs, each four-space level becoming one tab.
        Trigger(editor, "editor.convertIndentToTabs");
        Assert.Equal("def f():\n\tif x:\n\t\treturn 1\n", editor.ActiveCode.Text.ToString());
    }

    [Theory]
    [InlineData("editor.transformSelectedToCamel", "myVar")]
    [InlineData("editor.transformSelectedToLower", "my var")]
    [InlineData("editor.transformSelectedToSnake", "my_var")]
    [InlineData("editor.transformSelectedToUpper", "MY VAR")]
    [InlineData("editor.transformSelectedToTitle", "My Var")]
    public void CaseCommandsRewriteTheSelection(string id, string expected)
    {
        var editor = TestEditor.Open(TestEditor.WriteFile("a.py", "x = 'my VAR'\n"));
        var ed = ActiveEd();
        // Columns 6 to 12 span my VAR inside the quotes; the end column lies past the last
        // character.
        HeadlessConsole.Run(() => ed.Select((1, 6), (1, 12)));

        Trigger(editor, id);

        Assert.Equal($"x = '{expected}'\n", editor.ActiveCode.Text.ToString());
        Assert.Contains($"| x = '{expected}'", HeadlessConsole.Screen());
    }

    [Fact]
    public void FoldingHidesRegionsAndBlocksOnTheScreenAndUnfoldingShowsThem()
    {
        var editor = TestEditor.Open(TestEditor.WriteFile("a.py",
            "class A:\n    def f(self):\n        return 1\n#region setup\nx = 1\n#endregion\n"));

        Trigger(editor, "editor.foldAllMarkedRegions");
        var screen = HeadlessConsole.Screen();
        Assert.Contains("4 | #region setup ... (2 lines folded)", screen);
        Assert.DoesNotContain("x = 1", screen);
        Assert.Contains("return 1", screen);

        // Level 1 is the class A block, whose two body lines fold away.
        Trigger(editor, "editor.foldLevel1");
        screen = HeadlessConsole.Screen();
        Assert.Contains("1 | class A: ... (2 lines folded)", screen);
        Assert.DoesNotContain("return 1", screen);

        // Unfolding regions leaves the level fold, so return 1 stays hidden.
        Trigger(editor, "editor.unfoldAllMarkedRegions");
        screen = HeadlessConsole.Screen();
        Assert.Contains("x = 1", screen);
        Assert.DoesNotContain("return 1", screen);

        // Unfolding all levels clears every fold, regions included.
        Trigger(editor, "editor.unfoldAllLevels");
        Assert.DoesNotContain("folded", HeadlessConsole.Screen());
    }

    [Fact]
    public void ViewAndAssistanceTogglesFlipTheOptionsAndTheControlFollows()
    {
        var editor = TestEditor.Open(TestEditor.WriteFile("a.py", "x = 1\n"));
        var ed = ActiveEd();
        Assert.Contains(">1 | x = 1", HeadlessConsole.Screen());

        // Each toggle flips one default: line numbers, completion, nested and snippet completion
        // and diagnostics start on, white space and minimap start off.
        foreach (var id in new[] { "editor.toggleLineNumbers", "editor.toggleWhitespaces", "editor.toggleMinimap",
                     "editor.toggleCompletions", "editor.toggleNestedComplete", "editor.toggleSnippetsComplete", "editor.toggleDiagnostics" })
            Trigger(editor, id);

        Assert.False(ed.LineNumbers);
        Assert.True(ed.WhiteSpaces);
        Assert.True(ed.MiniMap);
        Assert.False(ed.Completion);
        Assert.False(ed.NestedCompletion);
        Assert.False(ed.SnippetCompletion);
        Assert.False(ed.Diagnostics);
        var screen = HeadlessConsole.Screen();
        Assert.Contains("no line numbers, white space shown, minimap, no completion", screen.Split("\n").Single(l => l.Contains("editor:")));
        Assert.Contains("> | x·=·1", screen);

        // Only the change is checked, as the starting value is not fixed by this test.
        var wordBased = ed.WordBasedCompletion;
        Trigger(editor, "editor.toggleWordBasedComplete");
        Assert.NotEqual(wordBased, ed.WordBasedCompletion);

        // Line numbers come back while white space stays shown.
        Trigger(editor, "editor.toggleLineNumbers");
        Assert.True(ed.LineNumbers);
        Assert.Contains(">1 | x·=·1", HeadlessConsole.Screen());
    }

    [Fact]
    public void MarkdownPreviewShowsMarkdigsHtmlAndTheEditorTheRawText()
    {
        var editor = TestEditor.Open(TestEditor.WriteFile("notes.md", "# Notes\n\nSome *text*.\n"));

        Trigger(editor, "editor.showMarkdownPreview");
        var screen = HeadlessConsole.Screen();
        Assert.Contains("editor: markdown preview", screen);
        // The heading id comes from the Markdown extensions the preview pipeline enables.
        Assert.Contains("| <h1 id=\"notes\">Notes</h1>", screen);
        Assert.Contains("| <p>Some <em>text</em>.</p>", screen);

        // Switching back drops the HTML and shows the raw lines again.
        Trigger(editor, "editor.showMarkdownEditor");
        screen = HeadlessConsole.Screen();
        Assert.DoesNotContain("<h1", screen);
        Assert.Contains("1 | # Notes", screen);
    }

    // Helpers

    internal static void Trigger(CodeEditor editor, string id)
    {
        // Runs the command on the UI thread and waits until the UI is idle, so the asserts see its
        // results.
        HeadlessConsole.Run(() => editor.TriggerCommand(id));
        HeadlessConsole.WaitIdle();
    }

    /// <summary>Waits (up to 10 s) for the condition, which the search box's typing delay needs.</summary>
    internal static void WaitFor(Func<bool> condition)
    {
        // Polls every 50 ms; on time-out the assert fails with the current screen in its message.
        var until = DateTime.UtcNow.AddSeconds(10);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < until, "timed out on:\n" + HeadlessConsole.Screen());
            Thread.Sleep(50);
        }
    }

    /// <summary>The editor control of the active script in the editor window.</summary>
    internal static Ed.Eto.Ed ActiveEd() => HeadlessConsole.Run(() =>
        HeadlessConsole.Windows.OfType<Form>().SelectMany(w => w.Children).OfType<Ed.Eto.Ed>().First(e => e.ParentWindow != null));

    /// <summary>
    /// Reads the private _rce field of CodeEditor through reflection; both ! operators assume the
    /// field exists and is set.
    /// </summary>
    internal static RCE Rce(CodeEditor editor) =>
        (RCE)typeof(CodeEditor).GetField("_rce", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(editor)!;

    /// <summary>
    /// Finds the command of type T among the active commands on the UI thread, so tests can read
    /// its Enabled state.
    /// </summary>
    internal static T Command<T>(CodeEditor editor) where T : BaseCommand =>
        HeadlessConsole.Run(() => Rce(editor).ActiveCommands.Find<T>());
}
