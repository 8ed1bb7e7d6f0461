/*
 * Drives the search tray through the headless console and checks the result rows it renders on
 * screen. The first test finds "foo" across two scripts, steps with Find Next, jumps from a result
 * row, replaces once, then replaces all, and undoes in the active script. The second test turns
 * each search option on and off and counts the result rows after every change. Each option is
 * triggered twice so the next step starts from the same settings. Every check waits for the
 * expected screen, because the results update after the term or an option changes.
 */
using Eto.Wpf;
using Xunit;
using static RhinoCodeEditor.Tests.EditingJobsTests;

namespace RhinoCodeEditor.Tests;

/// <summary>
/// The search jobs: the search tray finds and replaces over the open scripts and its
/// options narrow the results.
/// </summary>
public class SearchJobsTests
{
    [Fact]
    public void FindAndReplaceOverTwoScriptsWithUndo()
    {
        // Here "foo" sits at 1:1 and 2:7, since "print(" is six characters. In b.py below it sits
        // at 1:6, after "x = '".
        var a = TestEditor.WriteFile("a.py", "foo = 1\nprint(foo)\n");
        var b = TestEditor.WriteFile("b.py", "x = 'foo'\n");
        // b.py is passed first, so a.py is clicked to make it the active script that Find Next,
        // Replace Next and Undo act on.
        var editor = TestEditor.Open(b, a);
        HeadlessConsole.Click("a.py");
        var code = editor.ActiveCode;
        Assert.EndsWith("a.py", code.Uri.LocalPath);

        Trigger(editor, "editor.findReplace");
        // The tray searches the active script only until this is toggled.
        Trigger(editor, "editor.toggleActiveOnly");
        HeadlessConsole.Set("Search", "foo");
        // 1:6 is b.py's only match, so seeing it means the results now span both scripts, not only
        // the active one.
        WaitFor(() => HeadlessConsole.Screen().Contains("1:6 foo"));
        var screen = HeadlessConsole.Screen();
        Assert.Contains("v a.py", screen);
        Assert.Contains("1:1 foo", screen);
        Assert.Contains("2:7 foo", screen);
        Assert.Contains("v b.py", screen);

        // Caret (1, 2) lies inside the match at 1:1, past its start, so Find Next goes on to 2:7
        // and leaves the caret at its end, column 10 (7 + 3).
        HeadlessConsole.Run(() => ActiveEd().Caret = (1, 2));
        Trigger(editor, "editor.findNext");
        Assert.Equal((2, 10), ActiveEd().Caret);
        Assert.Equal("foo", ActiveEd().SelectedText);

        // After Go To Line moved the caret, a result still selects its match.
        Trigger(editor, "editor.gotoCodeLine");
        HeadlessConsole.Set("Type to search", "1\n");
        // Clicking the row selects its match and puts the caret at the match's end: column 1 + 3 =
        // 4.
        HeadlessConsole.Click("1:1 foo");
        Assert.Equal("foo", ActiveEd().SelectedText);
        Assert.Equal((1, 4), ActiveEd().Caret);

        HeadlessConsole.Set("Replace", "bar");
        Trigger(editor, "editor.replaceNext");
        // Splitting on "bar" and dropping the first piece leaves one piece per occurrence, so
        // Single asserts exactly one replacement was made.
        Assert.Single(code.Text.ToString().Split("bar")[1..]);
        Assert.Contains("foo", code.Text.ToString());

        Trigger(editor, "editor.replaceAll");
        Assert.Equal("bar = 1\nprint(bar)\n", code.Text.ToString());
        Assert.Equal("x = 'bar'\n", editor.Codes.Single(c => c.Uri.LocalPath == b).Text.ToString());
        // Waiting until all three old rows are gone keeps the screen from being read halfway
        // through a refresh.
        var results = TestEditor.WaitFor(s => !s.Contains("1:6 foo") && !s.Contains("1:1 foo") && !s.Contains("2:7 foo"));
        Assert.DoesNotContain("1:6 foo", results);
        Assert.DoesNotContain("1:1 foo", results);
        Assert.DoesNotContain("2:7 foo", results);

        // Undo is per script: it restores the active script's text before Replace All.
        Trigger(editor, "editor.undoLastCodeAction");
        // The first "bar" came from Replace Next, a separate action, so it survives the undo of
        // Replace All.
        Assert.Equal("bar = 1\nprint(foo)\n", code.Text.ToString());
        Assert.Contains("| print(foo)", HeadlessConsole.Screen());
    }

    [Fact]
    public void SearchOptionsNarrowTheResultsAndClearEmptiesTheBox()
    {
        // In a.py, case-insensitive "Foo" matches three times: Foo at 1:1, foo at 1:7 and the
        // start of foobar at 2:1. b.py adds one more match.
        var editor = TestEditor.Open(TestEditor.WriteFile("a.py", "Foo = foo\nfoobar = fao\n"),
            TestEditor.WriteFile("b.py", "foo = 2\n"));
        HeadlessConsole.Click("a.py");
        // Counts screen lines with a "]", spaces and a line:column pair, which is the shape of a
        // result row.
        var matches = () => HeadlessConsole.Screen().Split('\n').Count(l => System.Text.RegularExpressions.Regex.IsMatch(l, @"\] +\d+:\d+ "));

        Trigger(editor, "editor.findReplace");
        HeadlessConsole.Set("Search", "Foo");
        WaitFor(() => matches() == 3);

        Trigger(editor, "editor.toggleMatchCase");
        // Match case keeps only "Foo" at 1:1.
        WaitFor(() => matches() == 1);
        Trigger(editor, "editor.toggleMatchCase");
        WaitFor(() => matches() == 3);

        Trigger(editor, "editor.toggleWholeWord");
        // Whole word drops the match inside "foobar", leaving two.
        WaitFor(() => matches() == 2);
        Trigger(editor, "editor.toggleWholeWord");
        WaitFor(() => matches() == 3);

        Trigger(editor, "editor.toggleActiveOnly");
        // Searching every open script adds b.py's foo, making four rows and showing b.py's group.
        WaitFor(() => matches() == 4 && HeadlessConsole.Screen().Contains("v b.py"));
        Trigger(editor, "editor.toggleActiveOnly");
        WaitFor(() => matches() == 3);

        HeadlessConsole.Set("Search", "f.o");
        WaitFor(() => matches() == 0);
        // A literal term's dot is no pattern, whole words or not.
        Trigger(editor, "editor.toggleWholeWord");
        HeadlessConsole.Set("Search", "fao");
        // "fao" is a whole word in a.py, so it matches once; "f.o" matches nothing because the dot
        // is taken literally.
        WaitFor(() => matches() == 1);
        HeadlessConsole.Set("Search", "f.o");
        WaitFor(() => matches() == 0);
        Trigger(editor, "editor.toggleWholeWord");
        Trigger(editor, "editor.toggleRegex");
        // As a pattern, case-insensitive "f.o" matches Foo, foo, the start of foobar and fao,
        // which gives four rows.
        WaitFor(() => matches() == 4);

        Trigger(editor, "editor.toggleRegex");
        HeadlessConsole.Set("Search", "(");
        // Waiting until the criteria hold "(" makes sure the literal term is applied before regex
        // turns on. "(" alone is not a valid pattern, so the tray then reports the error.
        WaitFor(() => Rce(editor).ActiveState.ActiveSearchCriteria.SearchTerm == "(");
        Trigger(editor, "editor.toggleRegex");
        Assert.Contains("Regular Expression is invalid for search term", HeadlessConsole.Screen());

        Trigger(editor, "editor.clearSearch");
        // Clear Search leaves the Search box showing an empty quoted value.
        Assert.Contains("text box: \"\" (Search)", HeadlessConsole.Screen());
    }
}
