/*
 * Opens the editor headlessly and checks the window, panels and tabs it shows for the given files,
 * how command ids toggle the console or change nothing, how a missing file is reported, and that
 * command types carry distinct ids gathered by reflection.
 */
using System.Reflection;
using Eto.Wpf;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Editor.Commands;
using Xunit;

namespace RhinoCodeEditor.Tests;

/// <summary>
/// The start: the host opens the editor through CodeEditor.Open with its files and hands it
/// command ids.
/// </summary>
public class EditorStartTests
{
    [Fact]
    public void OpensTheWindowWithItsPanelsAndTheGivenFiles()
    {
        var script = TestEditor.WriteFile("a.py", "print(\"hi\")\n");
        var notes = TestEditor.WriteFile("notes.md", "# Notes\n");

        var editor = TestEditor.Open(script, notes);

        // Codes keep the order in which the files were passed to Open.
        Assert.Equal(["a.py", "notes.md"], editor.Codes.Select(c => Path.GetFileName(c.Uri.LocalPath)));
        var screen = HeadlessConsole.Screen();
        Assert.Contains("window: Code Editor", screen);
        Assert.Contains("menu: File >", screen);
        Assert.Contains("button: Run active script", screen);
        Assert.Contains("tab: Explorer", screen);
        Assert.Contains("tab: a.py\n", screen);
        // The notes.md tab carries the '*' marker and its text is on screen, while the a.py tab
        // has none.
        Assert.Contains("tab: notes.md *", screen);
        Assert.Contains("# Notes", screen);
        Assert.Contains("tab: Terminal", screen);

        HeadlessConsole.Click("a.py");
        screen = HeadlessConsole.Screen();
        Assert.Contains("print(\"hi\")", screen);
        // Once a.py is shown, the status bar names its language.
        Assert.Contains("label: Python 3.4", screen);
    }

    [Fact]
    public void CommandIdsToggleTheConsoleAndUnknownIdsChangeNothing()
    {
        var editor = TestEditor.Open(TestEditor.WriteFile("a.py", "print(1)\n"));
        var before = HeadlessConsole.Screen();
        Assert.DoesNotContain("label: Terminal", before);

        // An id with no command leaves the screen text exactly as it was.
        HeadlessConsole.Run(() => editor.TriggerCommand("editor.noSuchCommand"));
        Assert.Equal(before, HeadlessConsole.Screen());

        HeadlessConsole.Run(() => editor.TriggerCommand("editor.toggleConsole"));
        Assert.Contains("label: Terminal", HeadlessConsole.Screen());
    }

    [Fact]
    public void AMissingFileIsReportedAndTheEditorStillOpens()
    {
        // The path points into TestEditor.Root, where no file of that name is written.
        var editor = TestEditor.Open(Path.Combine(TestEditor.Root, "missing.py"));

        Assert.Empty(editor.Codes);
        var screen = HeadlessConsole.Screen();
        Assert.Contains("label: Error adding script", screen);
        Assert.Contains("button: Open Script", screen);
    }

    [Fact]
    public void EveryCommandHasAnIdOfItsOwn()
    {
        // Takes each concrete BaseCommand type in the editor's assembly; the attribute is read
        // without inheritance, and types without an id are skipped.
        var ids = typeof(BaseCommand).Assembly.GetTypes()
            .Where(t => !t.IsAbstract && typeof(BaseCommand).IsAssignableFrom(t))
            .Select(t => t.GetCustomAttribute<CommandIdAttribute>(false)?.ID)
            .Where(id => id != null)
            .ToList();

        // A floor on the count makes sure the scan found the commands before the uniqueness check
        // means anything.
        Assert.True(ids.Count > 150);
        Assert.Equal(ids.Count, ids.Distinct().Count());
    }
}
