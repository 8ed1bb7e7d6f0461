/*
 * Drives the code editor through a headless console and checks each file job end to end. Each test
 * opens an editor with TestEditor, fires commands by id with Trigger, and gives
 * HeadlessConsole.Answer the reply before the command that prompts. It then checks the editor's
 * Codes, the text from HeadlessConsole.Screen and the files on disk. Editor calls that touch the
 * UI are wrapped in HeadlessConsole.Run, and work that lands later, such as a file watcher's
 * reload, is awaited with Eventually instead of asserted at once.
 */
using System.Text.RegularExpressions;
using Eto.Wpf;
using Rhino.Runtime.Code;
using Xunit;
using static RhinoCodeEditor.Tests.TestEditor;

namespace RhinoCodeEditor.Tests;

/// <summary>
/// Jobs on scripts and files: new, open, recent, quick open, save, save as, close, tabs, rename,
/// delete, duplicate, revert, reveal, copy path, and the host's ways of opening and asking.
/// </summary>
public class FileJobsTests
{
    /// <summary>Waits (the UI loop running) until the condition holds, for what the file watcher reports.</summary>
    static void Eventually(Func<bool> condition)
    {
        // Checks the condition inside HeadlessConsole.Run up to 100 times, sleeping 100 ms and
        // waiting for idle between tries, so it gives up after at least ten seconds; the closing
        // Assert checks once more, so a timeout fails as a plain false.
        for (var i = 0; i < 100 && !HeadlessConsole.Run(condition); i++)
        {
            Thread.Sleep(100);
            HeadlessConsole.WaitIdle();
        }
        Assert.True(HeadlessConsole.Run(condition));
    }

    /// <summary>
    /// Sets the whole text of the control the screen labels "editor:", so each call replaces the
    /// script rather than appending; the save tests rely on this when they expect the file to hold
    /// exactly the typed text.
    /// </summary>
    static void Type(string text) => HeadlessConsole.Set("editor:", text);

    /// <summary>
    /// Null-safe, so an assertion on a missing active code compares against null instead of
    /// throwing.
    /// </summary>
    static string Title(Code code) => code?.Title;

    [Fact]
    public void NewScriptPicksALanguageAndOpensItsDefaultText()
    {
        // One script is already open, so after choosing a language the new script is the second
        // code.
        var editor = TestEditor.Open(TestEditor.WriteFile("a.py", "print(1)\n"));

        // The new-script command first shows a menu with one item per language, and nothing is
        // created until an item is clicked.
        Trigger(editor, "editor.newCode");
        var screen = HeadlessConsole.Screen();
        Assert.Contains("item: New Python 3", screen);
        Assert.Contains("item: New C#", screen);

        HeadlessConsole.Click("New Python 3");
        HeadlessConsole.WaitIdle();

        // Two codes: the opened a.py and the new one, which has no Uri because it has never been
        // saved.
        Assert.Equal(2, editor.Codes.Count());
        var code = editor.ActiveCode;
        Assert.Null(code.Uri);
        Assert.Equal("python", code.Language.Id.Taxon.Family);
        Assert.Contains("Hello from Python", code.Text.ToString());
        // Picking an item closes the language menu.
        Assert.DoesNotContain("item: New Python 3", HeadlessConsole.Screen());
    }

    [Fact]
    public void OpenShowsTheFileOnceAndABadPathIsReported()
    {
        var path = TestEditor.WriteFile("a.py", "print('a')\n");
        var editor = TestEditor.Open();

        // The path is given before the trigger so the open dialog the command shows takes it.
        HeadlessConsole.Answer(path);
        Trigger(editor, "editor.openCode");
        Assert.Equal("a.py", Title(editor.ActiveCode));
        Assert.Contains("print('a')", HeadlessConsole.Screen());

        // Opening the same path a second time must not add a second code.
        HeadlessConsole.Answer(path);
        Trigger(editor, "editor.openCode");
        Assert.Single(editor.Codes);

        var other = TestEditor.WriteFile("b.py", "print('b')\n");
        // Adding by Uri puts the new script after the existing one and makes it the active one.
        HeadlessConsole.Run(() => editor.AddCode(new Uri(other)));
        Assert.Equal(["a.py", "b.py"], editor.Codes.Select(Title));
        Assert.Equal("b.py", Title(editor.ActiveCode));

        // A path with no file behind it adds nothing and shows an error on the screen instead.
        HeadlessConsole.Run(() => editor.AddCode(new Uri(Path.Combine(TestEditor.Root, "nothing-here.py"))));
        Assert.Equal(2, editor.Codes.Count());
        Assert.Contains("Error adding script", HeadlessConsole.Screen());
    }

    [Fact]
    public void RecentScriptsReopenAMissingOneIsReportedAndClearingEmptiesTheList()
    {
        var a = TestEditor.WriteFile("a.py", "print('a')\n");
        var b = TestEditor.WriteFile("b.py", "print('b')\n");
        var editor = TestEditor.Open();
        // Both files go through the open dialog so that both enter the recent list.
        foreach (var path in new[] { a, b })
        {
            HeadlessConsole.Answer(path);
            Trigger(editor, "editor.openCode");
        }
        // Closing the active b.py leaves only a.py open, so b.py can only come back through the
        // recent list.
        Trigger(editor, "editor.closeCode");
        Assert.Single(editor.Codes);

        Trigger(editor, "editor.openRecentCode");
        // Recent items show the title and the full path in parentheses, so clicking by the prefix
        // "b.py (" picks that item.
        Assert.Contains($"item: b.py ({b})", HeadlessConsole.Screen());
        HeadlessConsole.Click("b.py (");
        HeadlessConsole.WaitIdle();
        Assert.Equal("b.py", Title(editor.ActiveCode));

        // A file deleted while the list shows.
        Trigger(editor, "editor.closeCode");
        // The file is deleted after the list is shown and before the click, so the editor only
        // finds it missing when it tries to open it.
        Trigger(editor, "editor.openRecentCode");
        File.Delete(b);
        HeadlessConsole.Click("b.py (");
        HeadlessConsole.WaitIdle();
        Assert.Single(editor.Codes);
        Assert.Contains("Can not find script at", HeadlessConsole.Screen());

        // Clearing asks for confirmation, answered with "Yes" ahead of time.
        HeadlessConsole.Answer("Yes");
        Trigger(editor, "editor.clearRecentCodes");
        Trigger(editor, "editor.openRecentCode");
        // a.py had been opened through the dialog too, so its absence shows the list was emptied.
        Assert.DoesNotContain("item: a.py", HeadlessConsole.Screen());
    }

    [Fact]
    public void QuickOpenListsTheExplorersScriptsAndFilters()
    {
        var a = TestEditor.WriteFile("a.py", "print('a')\n");
        var folder = Path.GetDirectoryName(a);
        Directory.CreateDirectory(Path.Combine(folder, "utils"));
        File.WriteAllText(Path.Combine(folder, "utils", "b.py"), "print('b')\n");
        var editor = TestEditor.Open();

        // The explorer is pointed at the folder that holds a.py and the utils subfolder.
        HeadlessConsole.Answer(folder);
        Trigger(editor, "editor.explorerChangeDir");
        // What the explorer shows: the utils folder expanded.
        HeadlessConsole.Click("utils");
        // Expanding the folder is waited for until b.py shows, so quick open lists what the
        // explorer now shows.
        TestEditor.WaitFor(s => s.Contains("b.py"));
        Trigger(editor, "editor.openFilePrompt");
        var screen = HeadlessConsole.Screen();
        // A script at the top of the folder shows its name alone (the trailing newline rules out a
        // path suffix), while a nested one shows its relative path in parentheses.
        Assert.Contains("item: a.py\n", screen);
        Assert.Contains("item: b.py (utils/b.py)", screen);

        // Typing "b" into the search box filters the list, and a.py drops out.
        HeadlessConsole.Set(Number("(Type to search)"), "b");
        screen = HeadlessConsole.Screen();
        Assert.DoesNotContain("item: a.py", screen);
        HeadlessConsole.Click(Number("item: b.py (utils/b.py)"));
        HeadlessConsole.WaitIdle();

        Assert.Equal("b.py", Title(editor.ActiveCode));
        // The text confirms the nested file's contents were loaded, not just a tab titled b.py.
        Assert.Equal("print('b')\n", editor.ActiveCode.Text.ToString());
    }

    [Fact]
    public void SaveWritesTheFileClearsTheMarkAndAsksForAPathWhenUntitled()
    {
        var a = TestEditor.WriteFile("a.py", "print(1)\n");
        var editor = TestEditor.Open(a);

        Type("print(2)\n");
        // Two marks: the first is the selected tab's mark and the second is the unsaved change.
        Assert.Contains("tab: a.py * *", HeadlessConsole.Screen());
        Trigger(editor, "editor.saveCode");
        Assert.Equal("print(2)\n", File.ReadAllText(a));
        // The file is written at once, but the modified mark clears later, so it is polled.
        Eventually(() => !HeadlessConsole.Screen().Contains("tab: a.py * *"));

        var c = Path.Combine(Path.GetDirectoryName(a), "c.py");
        // Adding plain text makes an untitled script, so saving it prompts for a path, answered
        // with c.
        HeadlessConsole.Run(() => editor.AddCode("print(3)\n"));
        HeadlessConsole.Answer(c);
        Trigger(editor, "editor.saveCode");
        Assert.Equal("print(3)\n", File.ReadAllText(c));
        // After saving, the script takes the Uri of the file it was written to.
        Assert.Equal(new Uri(c), editor.ActiveCode.Uri);

        // Save All writes every changed script.
        Type("print(4)\n");
        // c.py, still active, keeps print(4) unsaved; after switching to a.py and typing print(5),
        // one Save All must write both files.
        HeadlessConsole.Click("tab: a.py");
        Type("print(5)\n");
        Trigger(editor, "editor.saveAllCodes");
        Assert.Equal("print(5)\n", File.ReadAllText(a));
        Assert.Equal("print(4)\n", File.ReadAllText(c));
    }

    [Fact]
    public void SaveAsWritesTheNewFileAndTheTabFollows()
    {
        var a = TestEditor.WriteFile("a.py", "print(1)\n");
        var c = Path.Combine(Path.GetDirectoryName(a), "c.py");
        var editor = TestEditor.Open(a);

        Type("print(2)\n");
        HeadlessConsole.Answer(c);
        Trigger(editor, "editor.saveCodeAs");

        Assert.Equal("print(2)\n", File.ReadAllText(c));
        // Save As leaves the original file as it was on disk.
        Assert.Equal("print(1)\n", File.ReadAllText(a));
        Assert.Equal("c.py", Title(editor.ActiveCode));
        // The tab title follows the new file's name.
        Assert.Contains("tab: c.py *", HeadlessConsole.Screen());
    }

    [Fact]
    public void CloseAsksToSaveAChangedScriptAndCloseOthersAndAllFollow()
    {
        var a = TestEditor.WriteFile("a.py", "print('a')\n");
        var b = TestEditor.WriteFile("b.py", "print('b')\n");
        var c = TestEditor.WriteFile("c.py", "print('c')\n");
        var editor = TestEditor.Open(a, b, c);
        // a.py is made active so the close commands below act on it.
        HeadlessConsole.Click("tab: a.py");

        Type("changed\n");
        // Cancel at the save prompt keeps all three scripts open.
        HeadlessConsole.Answer("Cancel");
        Trigger(editor, "editor.closeCode");
        Assert.Equal(3, editor.Codes.Count());

        // "No" closes the script without writing, so the file keeps its first text.
        HeadlessConsole.Answer("No");
        Trigger(editor, "editor.closeCode");
        Assert.Equal(["b.py", "c.py"], editor.Codes.Select(Title));
        Assert.Equal("print('a')\n", File.ReadAllText(a));

        HeadlessConsole.Click("tab: b.py");
        Type("saved\n");
        // "Yes" writes the change before closing.
        HeadlessConsole.Answer("Yes");
        Trigger(editor, "editor.closeCode");
        Assert.Equal("saved\n", File.ReadAllText(b));
        Assert.Equal(["c.py"], editor.Codes.Select(Title));

        // c.py is changed before a and b are reopened, so its close button below acts on a changed
        // script that is not the active one.
        Type("closed\n");
        HeadlessConsole.Run(() => editor.AddCode(new Uri(a)));
        HeadlessConsole.Run(() => editor.AddCode(new Uri(b)));
        // A tab's close button closes its script, active or not, asking to save it when changed.
        HeadlessConsole.Answer("Cancel");
        HeadlessConsole.Click("close: c.py");
        Assert.Equal(3, editor.Codes.Count());
        HeadlessConsole.Answer("No");
        HeadlessConsole.Click("close: c.py");
        Assert.Equal(["a.py", "b.py"], editor.Codes.Select(Title));
        Assert.Equal("print('c')\n", File.ReadAllText(c));
        // Closing the others keeps only the active script, b.py, the last one added.
        Trigger(editor, "editor.closeOtherCodes");
        Assert.Equal(["b.py"], editor.Codes.Select(Title));

        // The code object is kept to use after every tab is closed.
        var closed = editor.Codes.Single();
        Trigger(editor, "editor.closeAllCodes");
        Assert.Empty(editor.Codes);
        // With no scripts open, the editor shows an Open Script button.
        Assert.Contains("button: Open Script", HeadlessConsole.Screen());
        // A closed script's code no longer reaches the editor when its environment is set again.
        HeadlessConsole.Run(() => closed.SetEnviron(new Rhino.Runtime.Code.Serialization.Snapshot(closed)));
    }

    [Fact]
    public void TabsActivateOnClickMoveByDragAndTheirOrderIsKeptAfterARestart()
    {
        // Each file holds a comment with its own name, so the screen shows which script is
        // displayed.
        var files = new[] { "a.py", "b.py", "c.py" }.Select(n => TestEditor.WriteFile(n, $"# {n}\n")).ToArray();
        // The same launch options, with one Id, are passed to every Open below; the tab order and
        // active tab restored after the restart are read back through them.
        var options = new CodeEditorLaunchOptions { Id = Guid.NewGuid() };
        var editor = TestEditor.Open();
        // The editor from TestEditor.Open is ended and replaced by one opened with these options,
        // holding the three files in order a, b, c.
        HeadlessConsole.Run(() =>
        {
            editor.EndEdit();
            editor = CodeEditor.Open(null, options);
            foreach (var file in files)
                editor.AddCode(new Uri(file));
        });
        HeadlessConsole.WaitIdle();

        // Dragging c.py onto a.py moves c.py to the front: c, a, b.
        HeadlessConsole.Drag("tab: c.py", "tab: a.py");
        HeadlessConsole.Click("tab: b.py");
        Assert.Equal("b.py", Title(editor.ActiveCode));
        Assert.Contains("# b.py", HeadlessConsole.Screen());

        // Ending the editor and opening it again with the same options stands for a restart.
        HeadlessConsole.Run(() =>
        {
            editor.EndEdit();
            editor = CodeEditor.Open(null, options);
        });
        HeadlessConsole.WaitIdle();

        Assert.Equal(["c.py", "a.py", "b.py"], editor.Codes.Select(Title));
        Assert.Equal("b.py", Title(editor.ActiveCode));

        // A right click on a tab opens the script menu, whose items act on that tab's script.
        HeadlessConsole.RightClick("tab: a.py");
        // The menu must list Save, Revert and a Close item in that order, then, after any number
        // of lines, Rename followed by Delete.
        Assert.Matches(@"context menu:\n.*Save.*\n.*Revert\n.*Close .*\n(.*\n)*.*Rename\n.*Delete\n", HeadlessConsole.Screen());
        // Close acts on a.py, the right-clicked tab, not on b.py, the active one.
        HeadlessConsole.Click("Close");
        HeadlessConsole.WaitIdle();
        Assert.Equal(["c.py", "b.py"], editor.Codes.Select(Title));
    }

    [Fact]
    public void RenameMovesTheFileAndTheTabFollows()
    {
        var a = TestEditor.WriteFile("a.py", "print(1)\n");
        var d = Path.Combine(Path.GetDirectoryName(a), "d.py");
        var editor = TestEditor.Open(a);

        Trigger(editor, "editor.renameCode");
        // The name box starts at "a.py"; typing just "d" gives d.py, so the extension is kept.
        HeadlessConsole.Set(Number("text box: \"a.py\""), "d");
        HeadlessConsole.Click("Ok");
        HeadlessConsole.WaitIdle();

        Assert.True(File.Exists(d));
        Assert.False(File.Exists(a));
        // The tab is retitled once the rename is noticed, which comes later, so it is polled.
        Eventually(() => HeadlessConsole.Screen().Contains("tab: d.py"));
        Assert.Equal(new Uri(d), editor.ActiveCode.Uri);
    }

    [Fact]
    public void DeleteRemovesTheFileAndClosesTheTab()
    {
        var a = TestEditor.WriteFile("a.py", "print(1)\n");
        var editor = TestEditor.Open(a);

        // Deleting asks for confirmation, answered "Yes" ahead of time.
        HeadlessConsole.Answer("Yes");
        Trigger(editor, "editor.deleteCode");

        Assert.False(File.Exists(a));
        Assert.Empty(editor.Codes);
    }

    [Fact]
    public void DuplicateOpensAnUnsavedCopy()
    {
        var a = TestEditor.WriteFile("a.py", "print(1)\n");
        var editor = TestEditor.Open(a);

        Trigger(editor, "editor.duplicateCode");

        var codes = editor.Codes.ToArray();
        Assert.Equal(2, codes.Length);
        // A duplicate has the same text, a new Id and no Uri until it is saved.
        Assert.Equal(codes[0].Text.ToString(), codes[1].Text.ToString());
        Assert.NotEqual(codes[0].Id, codes[1].Id);
        Assert.Null(codes[1].Uri);
    }

    [Fact]
    public void RevertReturnsToTheFileToAnEarlierSaveAndFollowsOutsideChanges()
    {
        var a = TestEditor.WriteFile("a.py", "v0\n");
        var editor = TestEditor.Open(a);

        Type("junk\n");
        // Revert reloads the file's text, dropping the unsaved "junk".
        Trigger(editor, "editor.revertCode");
        Assert.Equal("v0\n", editor.ActiveCode.Text.ToString());

        Type("v1\n");
        Trigger(editor, "editor.saveCode");
        // The short pause keeps the two saves from landing at the same moment.
        Thread.Sleep(50);
        Type("v2\n");
        Trigger(editor, "editor.saveCode");
        Trigger(editor, "editor.revertStateCode");
        // The save-state list is read from the screen: each saved state is an item line containing
        // "Save".
        var saves = HeadlessConsole.Screen().Split('\n').Where(l => l.Contains("item:") && l.Contains("Save")).ToList();
        Assert.Equal(2, saves.Count);
        // Newest first: the older save is the second.
        HeadlessConsole.Click(Regex.Match(saves[1], @"\[(\d+)\]").Groups[1].Value);
        HeadlessConsole.WaitIdle();
        Assert.Equal("v1\n", editor.ActiveCode.Text.ToString());

        // v1 is saved as the file's current text before it is overwritten from outside.
        Trigger(editor, "editor.saveCode");
        File.WriteAllText(a, "outside\n");
        // The file watcher reloads the text from disk after the outside write, which is polled
        // for.
        Eventually(() => editor.ActiveCode.Text.ToString() == "outside\n");
        // Reloaded, the tab shows no modified mark (only the mark of the selected tab).
        Assert.Contains("tab: a.py *\n", HeadlessConsole.Screen());
    }

    [Fact]
    public void CopyPathFillsTheClipboardAndRevealStartsTheFileBrowser()
    {
        var a = TestEditor.WriteFile("a.py", "print(1)\n");
        var log = Path.Combine(TestEditor.Root, Guid.NewGuid().ToString("N") + ".log");
        // A tools folder next to the test binaries is put first on PATH, and the log variable
        // points at a fresh file; the reveal check below expects a program found there to write
        // "explorer: select" and the path into that log.
        var explorer = Path.Combine(AppContext.BaseDirectory, "tools");
        var path = Environment.GetEnvironmentVariable("PATH");
        Environment.SetEnvironmentVariable("PATH", explorer + Path.PathSeparator + path);
        Environment.SetEnvironmentVariable("RHINOCODE_TOOLS_LOG", log);
        try
        {
            var editor = TestEditor.Open(a);

            Trigger(editor, "editor.copyCodePath");
            // The clipboard is read inside Run, as it belongs to the UI.
            Assert.Equal(a, HeadlessConsole.Run(() => Eto.Forms.Clipboard.Instance.Text));

            Trigger(editor, "editor.revealCode");
            Eventually(() => File.Exists(log) && File.ReadAllText(log).Contains("explorer: select " + a));
        }
        finally
        {
            // PATH and the log variable are restored even if an assertion fails, so later tests
            // see the environment as it was.
            Environment.SetEnvironmentVariable("PATH", path);
            Environment.SetEnvironmentVariable("RHINOCODE_TOOLS_LOG", null);
        }
    }

    [Fact]
    public void TheHostOpensFilesLockedAndAsksTheEditorsState()
    {
        var a = TestEditor.WriteFile("a.py", "print('a')\n");
        var b = TestEditor.WriteFile("b.py", "print('b')\n");
        // An editor is opened first, and the host then opens another with its own Id.
        TestEditor.Open();

        // Opening with a single Uri gives the host's locked script, the only tab.
        var editor = HeadlessConsole.Run(() => CodeEditor.Open(null, new Uri(a), new CodeEditorLaunchOptions { Id = Guid.NewGuid() }));
        HeadlessConsole.WaitIdle();
        Assert.Equal(["a.py"], editor.Codes.Select(Title));
        Assert.Equal("a.py", Title(editor.ActiveCode));
        Assert.Contains("tab: a.py *", HeadlessConsole.Screen());
        // Editing options are available both in general and for the active script's language.
        Assert.NotNull(editor.GetEditingOptions());
        Assert.NotNull(editor.GetEditingOptions(editor.ActiveCode.Language.Id));

        // A locked script is not closed as a tab: closing it closes the editor.
        Trigger(editor, "editor.closeCode");
        // Closing the locked script hides the whole editor.
        Assert.False(HeadlessConsole.Run(() => editor.IsVisible));

        var several = HeadlessConsole.Run(() =>
        {
            // The constructor with several Uris opens them in order and leaves the last one
            // active; a.py then shows no mark, since it is not selected.
            var opened = new CodeEditor(null, new[] { new Uri(a), new Uri(b) }, new CodeEditorLaunchOptions { Id = Guid.NewGuid() });
            opened.Show();
            return opened;
        });
        HeadlessConsole.WaitIdle();
        Assert.Equal(["a.py", "b.py"], several.Codes.Select(Title));
        Assert.Equal("b.py", Title(several.ActiveCode));
        Assert.Contains("tab: a.py\n", HeadlessConsole.Screen());
        // Closing the active script here also hides the editor, though b.py is not its only
        // script.
        Trigger(several, "editor.closeCode");
        Assert.False(HeadlessConsole.Run(() => several.IsVisible));
    }
}
