using System.Text.RegularExpressions;
using Eto.Wpf;
using Rhino.Runtime.Code;
using Xunit;
using static RhinoCodeEditor.Tests.TestEditor;

namespace RhinoCodeEditor.Tests;

/// <summary>
/// The browser side panel: its trays, the explorer on a folder of scripts and the command palette,
/// run as the example host runs them.
/// </summary>
public class BrowserJobsTests
{
    /// <summary>A folder of a.py, utils/b.py, notes.md and a __pycache__ folder.</summary>
    private static string MakeFolder()
    {
        var dir = Path.GetDirectoryName(TestEditor.WriteFile("a.py", "print(\"a\")\n"))!;
        Directory.CreateDirectory(Path.Combine(dir, "utils"));
        File.WriteAllText(Path.Combine(dir, "utils", "b.py"), "x = 1\n");
        File.WriteAllText(Path.Combine(dir, "notes.md"), "# Notes\n");
        Directory.CreateDirectory(Path.Combine(dir, "__pycache__"));
        File.WriteAllText(Path.Combine(dir, "__pycache__", "c.py"), "junk\n");
        return dir;
    }

    /// <summary>The screen once the editor's delayed work (search boxes, previews) is done.</summary>
    private static string ScreenAfterDelay(int ms = 900)
    {
        Thread.Sleep(ms);
        HeadlessConsole.WaitIdle();
        return HeadlessConsole.Screen();
    }

    /// <summary>Clicks a folder of the tree and waits for it to be listed.</summary>
    private static void Expand(string folder)
    {
        HeadlessConsole.Click(folder);
        WaitFor(s => !s.Contains("Expanding") && !s.Contains("(disabled)\n    "));
    }

    /// <summary>The explorer tree's lines on the screen.</summary>
    private static string Tree(string screen)
    {
        var lines = screen.Split('\n');
        var start = Array.FindIndex(lines, l => l.Trim() == "tree:");
        return start < 0 ? "" : string.Join("\n", lines.Skip(start + 1).TakeWhile(l => l.StartsWith("    ")).Select(l => Regex.Replace(l, @"\[\d+\] ", "")[4..].TrimEnd()));
    }

    [Fact]
    public void B3_FilterBoxNarrowsTheTreeAndBrowserFiltersExcludeFolders()
    {
        var dir = MakeFolder();
        var options = new CodeEditorLaunchOptions
        {
            Id = Guid.NewGuid(),
            BrowserFilters = [new RegexBrowserPathFilter(new Regex("^__pycache__$"), excludePath: true)],
        };
        var editor = Open(options);
        HeadlessConsole.Answer(dir);
        HeadlessConsole.Run(() => editor.TriggerCommand("editor.explorerChangeDir"));
        Assert.Equal("> utils\n  a.py\n  notes.md", Tree(HeadlessConsole.Screen()));

        HeadlessConsole.Set("Filter", "util");
        Assert.Equal("> utils", Tree(ScreenAfterDelay()));
        Expand("utils");
        Assert.Equal("* v utils\n    b.py", Tree(HeadlessConsole.Screen()));

        HeadlessConsole.Run(() => editor.TriggerCommand("editor.clearExplorerSearch"));
        var screen = ScreenAfterDelay();
        Assert.Contains("text box: \"\" (Filter)", screen);
        Assert.Equal("v utils\n    b.py\n  a.py\n  notes.md", Tree(screen));
    }

    /// <summary>The text of the browser's tray title (the label under the tab strip).</summary>
    private static string Tray(string screen) =>
        screen.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l is "label: Explorer" or "label: Search" or "label: Templates" or "label: Examples" or "label: Help") ?? "hidden";

    [Fact]
    public void B1_TrayTogglesShowTheirTrayAndTheShownOneHidesThePanel()
    {
        var editor = TestEditor.Open(TestEditor.WriteFile("a.py", "print(1)\n"));
        Assert.Equal("hidden", Tray(HeadlessConsole.Screen()));

        var seen = new List<string>();
        foreach (var tray in new[] { "Templates", "Search", "Examples", "Help", "Explorer" })
        {
            Trigger(editor, $"editor.toggle{tray}Tray");
            seen.Add(Tray(HeadlessConsole.Screen()));
        }
        Assert.Equal(["label: Templates", "label: Search", "label: Examples", "label: Help", "label: Explorer"], seen);
        Assert.Contains("tab: Explorer *", HeadlessConsole.Screen());

        Trigger(editor, "editor.toggleExplorerTray");
        Assert.Equal("hidden", Tray(HeadlessConsole.Screen()));
        Trigger(editor, "editor.toggleBrowser");
        Assert.Equal("label: Explorer", Tray(HeadlessConsole.Screen()));
        Trigger(editor, "editor.toggleBrowser");
        Assert.Equal("hidden", Tray(HeadlessConsole.Screen()));
    }

    [Fact]
    public void B2_ExplorerFollowsTheChosenFolderTheActiveScriptAndTheClearAndUndoes()
    {
        var dir = MakeFolder();
        var editor = TestEditor.Open();
        HeadlessConsole.Answer(dir);
        Trigger(editor, "editor.explorerChangeDir");
        Assert.Equal("> utils\n> __pycache__\n  a.py\n  notes.md", Tree(HeadlessConsole.Screen()));

        HeadlessConsole.Run(() => editor.AddCode(new Uri(Path.Combine(dir, "utils", "b.py"))));
        Trigger(editor, "editor.explorerChangeDirActiveCode");
        Assert.Equal("  b.py", Tree(HeadlessConsole.Screen()));

        // Without a folder of its own the explorer shows the active script's folder: with none, nothing.
        HeadlessConsole.Run(editor.RemoveAllCodes);
        Trigger(editor, "editor.explorerClearDir");
        Trigger(editor, "editor.toggleExplorerTray");
        Assert.Equal("", Tree(HeadlessConsole.Screen()));

        Trigger(editor, "editor.undoLastAction");
        Trigger(editor, "editor.undoLastAction");
        Assert.Equal("> utils\n> __pycache__\n  a.py\n  notes.md", Tree(HeadlessConsole.Screen()));
    }

    private static CodeEditor OpenOnFolder(string dir, params string[] files)
    {
        var editor = TestEditor.Open(files);
        HeadlessConsole.Answer(dir);
        Trigger(editor, "editor.explorerChangeDir");
        return editor;
    }

    [Fact]
    public void B4_ActivatingAnExplorerItemOpensItInATab()
    {
        var dir = MakeFolder();
        var editor = OpenOnFolder(dir);

        HeadlessConsole.Click("a.py");
        HeadlessConsole.Click("a.py");
        Assert.Equal(Path.Combine(dir, "a.py"), editor.ActiveCode.Uri.LocalPath);

        Expand("utils");
        HeadlessConsole.Click("b.py");
        Trigger(editor, "editor.explorerOpenItem");
        Assert.Equal(["a.py", "b.py"], editor.Codes.Select(c => c.Title));
        Assert.Contains("tab: b.py *", HeadlessConsole.Screen());
    }

    [Fact]
    public void B5_AddingAScriptInTheExplorerCreatesItWithTheDefaultTextAndOpensIt()
    {
        var dir = MakeFolder();
        var editor = OpenOnFolder(dir);

        Trigger(editor, "editor.explorerAddItem");
        HeadlessConsole.Click("Python 3");
        Assert.Contains("dialog: Add New Python 3", HeadlessConsole.Screen());
        HeadlessConsole.Set(Number("text box: \"untitled\""), "utils/m");
        HeadlessConsole.Click("Ok");

        var path = Path.Combine(dir, "utils", "m.py");
        Assert.StartsWith("#! python3", File.ReadAllText(path));
        Assert.Equal(path, editor.ActiveCode.Uri.LocalPath);
        Assert.StartsWith("#! python3", editor.ActiveCode.Text.ToString());
        Assert.DoesNotContain("dialog:", HeadlessConsole.Screen());
    }

    [Fact]
    public void B6_RenamingAndRemovingExplorerItemsChangeTheDiskAndTheTree()
    {
        var dir = MakeFolder();
        var editor = OpenOnFolder(dir);

        HeadlessConsole.Click("a.py");
        Trigger(editor, "editor.explorerRenameItem");
        Assert.Contains("dialog: Rename a.py", HeadlessConsole.Screen());
        HeadlessConsole.Set(Number("text box: \"a.py\""), "z.py");
        HeadlessConsole.Click("Ok");
        Assert.Equal(["notes.md", "z.py"], Directory.GetFiles(dir).Select(Path.GetFileName).Order());
        Assert.Equal("> utils\n> __pycache__\n  notes.md\n  z.py", Tree(WaitFor(s => s.Contains("z.py"))));

        HeadlessConsole.Click("z.py");
        HeadlessConsole.Answer("No");
        Trigger(editor, "editor.explorerRemoveItem");
        Assert.True(File.Exists(Path.Combine(dir, "z.py")));
        HeadlessConsole.Answer("Yes");
        Trigger(editor, "editor.explorerRemoveItem");
        Assert.False(File.Exists(Path.Combine(dir, "z.py")));
        Assert.Equal("> utils\n> __pycache__\n  notes.md", Tree(WaitFor(s => !s.Contains("z.py"))));
    }

    [Fact]
    public void B7_SelectingScriptsPreviewsThemReadOnly()
    {
        var dir = MakeFolder();
        var editor = OpenOnFolder(dir, TestEditor.WriteFile("x.py", "x\n"));

        HeadlessConsole.Click("a.py");
        var screen = WaitFor(s => s.Contains("print(\"a\")"));
        Assert.Contains("close: a.py\n  editor: python (read-only)", screen);
        Expand("utils");
        HeadlessConsole.Click("b.py");
        screen = WaitFor(s => s.Contains("x = 1"));
        Assert.Contains("close: b.py\n  editor: python (read-only)", screen);
        Assert.DoesNotContain("print(\"a\")", screen);
        Assert.Equal(["x.py"], editor.Codes.Select(c => c.Title));

        Trigger(editor, "editor.closePreview");
        Assert.DoesNotContain("x = 1", HeadlessConsole.Screen());

        var code = RhinoCode.Languages.QueryLatest(Rhino.Runtime.Code.Languages.LanguageSpec.Python3).CreateCode();
        code.Text.Set("y = 2\n");
        HeadlessConsole.Run(() => editor.OpenPreview(code));
        Assert.Contains("y = 2", HeadlessConsole.Screen());
        HeadlessConsole.Run(editor.ClosePreview);
        Assert.DoesNotContain("y = 2", HeadlessConsole.Screen());
    }

    [Fact]
    public void H6_CommandPaletteFiltersToTheFormatCommandAndRunsIt()
    {
        var script = TestEditor.WriteFile("f.cs", "// #! csharp\nint  f( int x ){return x;}\n");
        var editor = TestEditor.Open(script);

        Trigger(editor, "editor.openCommandPrompt");
        var screen = HeadlessConsole.Screen();
        Assert.Contains("item: Open\n", screen);
        Assert.DoesNotContain("item: Continue\n", screen);

        HeadlessConsole.Set("Type to search", "format");
        screen = HeadlessConsole.Screen();
        Assert.Contains("item: Format\n", screen);
        Assert.DoesNotContain("item: Open\n", screen);

        // Enter in the search box runs the selected command.
        HeadlessConsole.Run(() =>
        {
            var box = HeadlessConsole.Windows.Last().Children.OfType<Eto.Forms.TextBox>().First();
            Reflect.Raise(box, "OnKeyDown", new Eto.Forms.KeyEventArgs(Eto.Forms.Keys.Enter, Eto.Forms.KeyEventType.KeyDown));
        });
        HeadlessConsole.WaitIdle();
        Assert.DoesNotContain("Type to search", HeadlessConsole.Screen());
        Assert.NotEqual("// #! csharp\nint  f( int x ){return x;}\n", editor.ActiveCode.Text.ToString());
    }
}
