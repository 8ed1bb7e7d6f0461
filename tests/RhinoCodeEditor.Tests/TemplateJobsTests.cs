/*
 * These tests drive a code editor through a text-screen console and check its templates, examples
 * and help trays and two help dialogs. Each test opens an editor with TestEditor.Open and fires
 * commands with Trigger. It reads the rendered screen as a string and clicks or fills items by
 * their text or by the bracketed number on their line. Answer is called before the Trigger whose
 * prompt it fills, while dialog buttons are clicked after Trigger returns. Every test shares one
 * console screen and one UI thread, so no two of them run at once.
 */
using System.Text.RegularExpressions;
using Eto.Wpf;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;
using Xunit;
using static RhinoCodeEditor.Tests.TestEditor;

namespace RhinoCodeEditor.Tests;

/// <summary>
/// The templates and examples trays on folders of scripts, run as the example host runs them.
/// </summary>
public class TemplateJobsTests
{
    /// <summary>
    /// The trailing newline is part of the expected text, so the comparisons after a save or an
    /// open check the whole file exactly.
    /// </summary>
    private const string Hello = "print(\"hello template\")\n";

    /// <summary>A folder holding hello.py.</summary>
    private static string MakeTemplates() => Path.GetDirectoryName(TestEditor.WriteFile("hello.py", Hello))!;

    /// <summary>Clicks the tree item (not a code tab) of that name, once the tree lists it.</summary>
    private static void ClickItem(string name)
    {
        // Tree lines read like "[7]   greet.py" or "[7] *   greet.py", with two spaces before the
        // name. The escaped name must end the line, so "hello.py" does not match "hello.pyc".
        // Split drops the newline, so it is added back before the line is matched.
        var line = WaitFor(s => Regex.IsMatch(s, $@"\] (\* )?  {Regex.Escape(name)}\n")).Split('\n').First(l => Regex.IsMatch(l + "\n", $@"\] (\* )?  {Regex.Escape(name)}\n"));
        // Clicking by the item's number rather than its text keeps a tab or label with the same
        // name from taking the click.
        HeadlessConsole.Click(Regex.Match(line, @"\[(\d+)\]").Groups[1].Value);
    }

    /// <summary>An editor showing the templates tray on the folder.</summary>
    private static CodeEditor OpenOnTemplates(string dir)
    {
        var editor = TestEditor.Open();
        Trigger(editor, "editor.toggleTemplatesTray");
        // The folder is queued before the change-folder command so that the command's prompt
        // receives it.
        HeadlessConsole.Answer(dir);
        Trigger(editor, "editor.templatesChangeDir");
        return editor;
    }

    [Fact]
    public void T1_ATemplateOpensAsAnUntitledCopyThatSavesElsewhere()
    {
        var dir = MakeTemplates();
        var editor = OpenOnTemplates(dir);

        // Selecting the item first gives the open command a target.
        HeadlessConsole.Click("hello.py");
        Trigger(editor, "editor.templatesOpenItem");
        var copy = editor.ActiveCode;
        Assert.Equal(Hello, copy.Text.ToString());
        // No storage means the copy is untitled and is not tied to the template file.
        Assert.False(copy.HasStorage);

        copy.Text.Set("print(\"changed\")\n");
        // Writing a throwaway file gets a fresh folder under the root, so mine.py is saved away
        // from the templates folder.
        var target = Path.Combine(Path.GetDirectoryName(TestEditor.WriteFile("x.txt", ""))!, "mine.py");
        HeadlessConsole.Answer(target);
        Trigger(editor, "editor.saveCode");
        Assert.Equal("print(\"changed\")\n", File.ReadAllText(target));
        // The template on disk is still the original, so the save went only to the new path.
        Assert.Equal(Hello, File.ReadAllText(Path.Combine(dir, "hello.py")));
    }

    [Fact]
    public void T2_TheTemplatesFolderIsChosenClearedAndTheClearUndone()
    {
        var dir = MakeTemplates();
        var editor = OpenOnTemplates(dir);
        Assert.Contains("  hello.py", HeadlessConsole.Screen());

        Trigger(editor, "editor.templatesClearDir");
        // A bare "Templates" label with nothing after it means no folder is set.
        Assert.Contains("label: Templates\n", HeadlessConsole.Screen());
        Assert.DoesNotContain("hello.py", HeadlessConsole.Screen());

        Trigger(editor, "editor.undoLastAction");
        Assert.Contains("  hello.py", HeadlessConsole.Screen());
    }

    [Fact]
    public void T3_TheTemplateFileItselfOpensAndSavesInPlace()
    {
        var dir = MakeTemplates();
        var editor = OpenOnTemplates(dir);

        HeadlessConsole.Click("hello.py");
        Trigger(editor, "editor.templatesOpenTemplateItem");
        // The open code points at the template path itself and not at a copy, so saving writes
        // back in place.
        Assert.Equal(Path.Combine(dir, "hello.py"), editor.ActiveCode.Uri.LocalPath);
        editor.ActiveCode.Text.Set("print(\"edited\")\n");
        Trigger(editor, "editor.saveCode");
        Assert.Equal("print(\"edited\")\n", File.ReadAllText(Path.Combine(dir, "hello.py")));
    }

    [Fact]
    public void T4_TemplatesAreAddedRenamedAndRemoved()
    {
        var dir = MakeTemplates();
        var editor = OpenOnTemplates(dir);

        Trigger(editor, "editor.templatesAddItem");
        HeadlessConsole.Click("Python 3");
        // Number finds the text box that shows the default name "untitled". The ".py" seen in the
        // assertion after it follows from the Python 3 choice.
        HeadlessConsole.Set(Number("text box: \"untitled\""), "greet");
        HeadlessConsole.Click("Ok");
        Assert.True(File.Exists(Path.Combine(dir, "greet.py")));

        // ClickItem waits until the tree lists the new file before it selects it.
        ClickItem("greet.py");
        Trigger(editor, "editor.templatesRenameItem");
        HeadlessConsole.Set(Number("text box: \"greet.py\""), "hi.py");
        HeadlessConsole.Click("Ok");
        Assert.True(File.Exists(Path.Combine(dir, "hi.py")));
        Assert.False(File.Exists(Path.Combine(dir, "greet.py")));

        ClickItem("hi.py");
        // The "Yes" is queued before removal so that the confirmation accepts it.
        HeadlessConsole.Answer("Yes");
        Trigger(editor, "editor.templatesRemoveItem");
        Assert.False(File.Exists(Path.Combine(dir, "hi.py")));
    }

    [Fact]
    public void T5_T6_TheHostsExamplesAreListedOpenedAddedAndRemoved()
    {
        var dir = Path.GetDirectoryName(TestEditor.WriteFile("one.py", "print(\"example one\")\n"))!;
        var editor = TestEditor.Open();
        // The trailing slash makes the Uri name the folder itself rather than a file in its
        // parent.
        var uri = new Uri(dir + "/");
        // The library is set on the UI thread from the first storage site that knows the folder,
        // with no language filter.
        HeadlessConsole.Run(() => editor.ExamplesLibrary = RhinoCode.StorageSites.OfUri(uri).First().QueryFast(uri, LanguageSpec.Any));
        Trigger(editor, "editor.toggleExamplesTray");
        WaitFor(s => s.Contains("one.py"));

        HeadlessConsole.Click("one.py");
        HeadlessConsole.Click("one.py");
        // After the two clicks the active code holds the example's text.
        Assert.Equal("print(\"example one\")\n", editor.ActiveCode.Text.ToString());

        Trigger(editor, "editor.examplesAddItem");
        HeadlessConsole.Click("Python 3");
        HeadlessConsole.Set(Number("text box: \"untitled\""), "two");
        HeadlessConsole.Click("Ok");
        Assert.True(File.Exists(Path.Combine(dir, "two.py")));

        ClickItem("two.py");
        HeadlessConsole.Answer("Yes");
        Trigger(editor, "editor.examplesRemoveItem");
        Assert.False(File.Exists(Path.Combine(dir, "two.py")));
    }

    [Fact]
    public void H1_HelpLinksGoToTheSystemsUrlOpener()
    {
        // A fresh log name keeps lines from an earlier run out of the check.
        var log = Path.Combine(TestEditor.Root, "urls-" + Guid.NewGuid().ToString("N") + ".txt");
        var opener = Path.Combine(AppContext.BaseDirectory, "tools");
        var path = Environment.GetEnvironmentVariable("PATH");
        // The tools folder goes first on PATH, so its opener is found before any other.
        Environment.SetEnvironmentVariable("PATH", opener + Path.PathSeparator + path);
        Environment.SetEnvironmentVariable("RHINOCODE_TOOLS_LOG", log);
        try
        {
            var editor = TestEditor.Open();
            Trigger(editor, "editor.openHelpTopics");
            HeadlessConsole.Run(() => CodeEditor.OpenUrl("https://example.org/page"));
            // This polls at most 50 times at 100 ms, about 5 s, until both opens have been logged.
            for (var i = 0; i < 50 && (!File.Exists(log) || File.ReadAllLines(log).Length < 2); i++)
                Thread.Sleep(100);
            // Order() makes the check independent of which of the two opens logged first.
            Assert.Equal(["open: https://developer.vendor.example/api/RhinoScriptSyntax/", "open: https://example.org/page"], File.ReadAllLines(log).Order());
        }
        finally
        {
            // Restoring PATH and clearing the log variable keeps later tests from using the
            // logging opener.
            Environment.SetEnvironmentVariable("PATH", path);
            Environment.SetEnvironmentVariable("RHINOCODE_TOOLS_LOG", null);
        }
    }

    [Fact]
    public void H7_TheLanguageStatusPanelHasARowPerLanguage()
    {
        var editor = TestEditor.Open();
        Trigger(editor, "editor.openLanguageStatusPanel");
        var screen = HeadlessConsole.Screen();
        Assert.Contains("dialog: Language Status", screen);
        // Each row's language id is captured from its "Successfully Initialized" line.
        var rows = Regex.Matches(screen, @"item: (.+) Language Successfully Initialized").Select(m => m.Groups[1].Value);
        // Comparing the sorted lists checks for exactly one row per language and no row for
        // anything else.
        Assert.Equal(RhinoCode.Languages.Select(l => l.Id.ToString()).Order(), rows.Order());
    }

    /// <summary>Clicks the first item of that text and waits for the tray to settle.</summary>
    private static string ClickAndWait(string text, Func<string, bool> done)
    {
        HeadlessConsole.Click(text);
        return WaitFor(done);
    }

    [Fact]
    public void H2_H3_H4_TheHelpTrayBrowsesSearchesAndAddsTheLegacyLibraries()
    {
        var editor = TestEditor.Open();
        Trigger(editor, "editor.toggleHelpTray");
        var screen = WaitFor(s => s.Contains("> Rhino.Runtime.Code (1.0)") && s.Contains("> IronPython (2.7)"));
        // Legacy libraries stay hidden until the legacy toggle further down.
        Assert.DoesNotContain("Rhino (0.9)", screen);
        ClickAndWait("IronPython (2.7)", s => s.Contains("> builtins"));
        Assert.Contains("  print\n", ClickAndWait("builtins", s => s.Contains("  print\n")));

        ClickAndWait("Rhino.Runtime.Code (1.0)", s => s.Contains("> Rhino.Runtime.Code.Display"));
        ClickAndWait("Rhino.Runtime.Code.Display", s => s.Contains("  UriSet"));
        screen = ClickAndWait("UriSet", s => s.Contains("web view: "));
        Assert.Contains("tab: UriSet", screen);
        // The help page is a local HTML file under the root's help folder, named after the type's
        // full name.
        Assert.Contains("web view: " + new Uri(Path.Combine(Root, "help", "Rhino.Runtime.Code", "Rhino.Runtime.Code.Display.UriSet.html")), screen);

        HeadlessConsole.Set("Search", "UriSe");
        // Filtering on "UriSe" hides the Editing namespace but keeps the Display branch that leads
        // to UriSet.
        screen = WaitFor(s => !s.Contains("Rhino.Runtime.Code.Editing"));
        Assert.Contains("> Rhino.Runtime.Code.Display", screen);
        Assert.DoesNotContain("Rhino.Runtime.Code.Editing", screen);

        // As plain text "(" matches nothing. Once the regex toggle is on, it becomes an invalid
        // pattern and the error label appears instead.
        HeadlessConsole.Set("Search", "(");
        WaitFor(s => s.Contains("No matches found") && !s.Contains("> Rhino.Runtime.Code.Display"));
        Trigger(editor, "editor.toggleHelpRegex");
        screen = WaitFor(s => s.Contains("Regular Expression is invalid"));
        Assert.Contains("label: Regular Expression is invalid for search term", screen);

        Trigger(editor, "editor.toggleLegacyHelpTray");
        Assert.Contains("Rhino (0.9)", WaitFor(s => s.Contains("Rhino (0.9)")));
    }

    [Fact]
    public void H5_SelectingAHelpEntryShowsItsCardInTheConsoleAndTheToggleHidesIt()
    {
        var editor = TestEditor.Open(TestEditor.WriteFile("card.py", "print(1)\n"));
        Trigger(editor, "editor.toggleHelpTray");
        WaitFor(s => s.Contains("> Rhino.Runtime.Code (1.0)"));
        ClickAndWait("Rhino.Runtime.Code (1.0)", s => s.Contains("> Rhino.Runtime.Code.Display"));
        ClickAndWait("Rhino.Runtime.Code.Display", s => s.Contains("  UriSet"));
        var screen = ClickAndWait("UriSet", s => s.Contains("| class Rhino.Runtime.Code.Display.UriSet"));
        Assert.Contains("tab: Help *", screen);
        Assert.Contains("| UriSet\n    | class Rhino.Runtime.Code.Display.UriSet", screen);
        // The help card is reached through the editor's private _rce field by reflection, because
        // its title is checked and not only the screen.
        var rce = (RhinoCodeEditor.Editor.RCE)typeof(CodeEditor).GetField("_rce", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!.GetValue(editor)!;
        Assert.Equal("Help (Rhino.Runtime.Code)", rce.Console.HelpCard.Title);

        // Toggling the card tray removes the card's class line from the screen.
        Trigger(editor, "editor.toggleHelpCardTray");
        Assert.DoesNotContain("| class Rhino.Runtime.Code.Display.UriSet", HeadlessConsole.Screen());
    }
}
