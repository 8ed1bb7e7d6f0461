/*
 * Exercises script projects through the editor's commands and dialogs. CreateTools and
 * ToolsWithScript build a project named Tools in a fresh folder; each test then fires project
 * commands by id, answers prompts and clicks items, and checks editor.ActiveProject, the project
 * file read back as JSON and the screen text. The project tray redraws its tree on a timer, so
 * screen checks go through WaitFor, which polls until a pattern matches. Two helpers reach private
 * fields by reflection: the RCE window behind a CodeEditor and the tray's modified dot.
 */
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Eto.Wpf;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Projects.Local;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.Editor;
using RhinoCodeEditor.Editor.Commands;
using RhinoCodeEditor.Extensions;
using Xunit;
using static RhinoCodeEditor.Tests.TestEditor;

namespace RhinoCodeEditor.Tests;

/// <summary>
/// The project jobs: projects created, opened, edited, filled, run, saved, closed and
/// published through the editor's commands and dialogs, on the runtime stand-in's project server.
/// </summary>
public class ProjectJobsTests : IDisposable
{
    /// <summary>
    /// Every window is closed so one test's editors don't show on the next test's screen.
    /// </summary>
    public void Dispose() => HeadlessConsole.Run(() =>
    {
        foreach (var window in HeadlessConsole.Windows.ToList())
            window.Close();
    });

    /// <summary>A new empty folder of the root.</summary>
    private static string NewFolder() => Directory.CreateDirectory(Path.Combine(TestEditor.Root, Guid.NewGuid().ToString("N"))).FullName;

    /// <summary>The number of the first screen line containing <paramref name="text"/> that comes after lines containing each of <paramref name="after"/>, in turn.</summary>
    private static string Number(string screen, string text, params string[] after)
    {
        var lines = screen.Split('\n');
        var start = 0;
        foreach (var a in after)
            start = Array.FindIndex(lines, start, l => l.Contains(a)) + 1;
        var line = lines.Skip(start).First(l => l.Contains(text));
        return Regex.Match(line, @"\[(\d+)\]").Groups[1].Value;
    }

    /// <summary>
    /// A known author lets the Edit Project dialog be saved; with none, Save Changes is disabled,
    /// as the author test shows.
    /// </summary>
    private static readonly PublisherIdentity Ann = new("ann@example.com", "Ann", null, null, null, null, null);

    /// <summary>Creates the project Tools in a new folder through the create command, saving its Edit Project dialog (an author is known).</summary>
    private static (CodeEditor Editor, string File) CreateTools(params string[] files)
    {
        RCE.Publishers.Register(Ann);
        var editor = TestEditor.Open(files);
        var file = Path.Combine(NewFolder(), "Tools." + LocalProjectServer.Extension);
        // The path is given before the create command, whose save dialog takes it.
        HeadlessConsole.Answer(file);
        Trigger(editor, "editor.projectCreate");
        // Saving the Edit Project dialog that the create command opens.
        HeadlessConsole.Click("Save Changes");
        return (editor, file);
    }

    /// <summary>
    /// The project file is expected to hold a JSON object at its top.
    /// </summary>
    private static JsonObject Read(string file) => JsonNode.Parse(File.ReadAllText(file))!.AsObject();

    [Fact]
    public void CreateSavesTheFileShowsTheTrayAndOpensEditProject()
    {
        RCE.Publishers.Register(Ann);
        var editor = TestEditor.Open();
        var file = Path.Combine(NewFolder(), "Tools." + LocalProjectServer.Extension);
        HeadlessConsole.Answer(file);

        Trigger(editor, "editor.projectCreate");

        // The file is written by the create command itself, before the dialog is saved.
        Assert.True(File.Exists(file));
        var screen = HeadlessConsole.Screen();
        Assert.Contains("dialog: Edit Project", screen);
        Assert.Contains("text box: \"Tools\"", screen);
        HeadlessConsole.Click("Save Changes");
        screen = HeadlessConsole.Screen();
        Assert.DoesNotContain("dialog: Edit Project", screen);
        // Once saved, the project tab is selected and the tray is labeled with the project's name.
        Assert.Contains("tab: Project *", screen);
        Assert.Contains("label: Tools\n", screen);
        Assert.Equal("Tools", editor.ActiveProject.Identity.Name);
    }

    [Fact]
    public void OpenShowsTheTreeAndTheServer()
    {
        // The project is created in one editor and opened in a fresh one, so the open command
        // reads it from disk.
        var (_, file) = CreateTools();
        var editor = TestEditor.Open();
        HeadlessConsole.Answer(file);

        Trigger(editor, "editor.projectOpen");

        Assert.Equal(file, editor.ActiveProject.Storage.Uri.LocalPath);
        var screen = HeadlessConsole.Screen();
        Assert.Contains("label: Tools\n", screen);
        // The tree shows scripts, Libraries and Shared in that order.
        Assert.Matches(@"\] .*scripts\n.*\] .*Libraries\n.*\] .*Shared\n", screen);
        Assert.Contains("label: Script Project", screen);
    }

    [Fact]
    public void EditSavesAValidVersionAndRefusesAnInvalidOne()
    {
        var (editor, file) = CreateTools();
        Trigger(editor, "editor.projectEdit");
        var screen = HeadlessConsole.Screen();
        // The version's major box is the first text box after the Version label.
        var major = Number(screen, "text box", "label: Version");

        // A non-number makes the version show "???", reports the bad major part and disables
        // saving.
        HeadlessConsole.Set(major, "x");
        screen = HeadlessConsole.Screen();
        Assert.Contains("label: ???", screen);
        Assert.Contains("Bad Major format", screen);
        Assert.Contains("button: Save Changes (disabled)", screen);

        HeadlessConsole.Set(major, "1");
        // Minor and patch boxes are numbered right after the major one: if the major is 12, the
        // others are 13 and 14, which gives 1.2.0.
        HeadlessConsole.Set((int.Parse(major) + 1).ToString(), "2");
        HeadlessConsole.Set((int.Parse(major) + 2).ToString(), "0");
        Assert.Contains("label: 1.2.0\n", HeadlessConsole.Screen());
        HeadlessConsole.Click("Save Changes");

        Assert.Equal("1.2.0", Read(file)["identity"]!["version"]!.GetValue<string>());
    }

    [Fact]
    public void AnAuthorAddedInTheAuthorsDialogIsSelectableAndStored()
    {
        // A new registry leaves no authors, so the new project starts with "No Author".
        RCE.Publishers = new RCE.PublishersRegistry();
        var editor = TestEditor.Open();
        var file = Path.Combine(NewFolder(), "Tools." + LocalProjectServer.Extension);
        HeadlessConsole.Answer(file);
        Trigger(editor, "editor.projectCreate");
        var screen = HeadlessConsole.Screen();
        Assert.Contains("* No Author (disabled)", screen);
        Assert.Contains("label: Author is required", screen);
        Assert.Contains("button: Save Changes (disabled)", screen);

        // Edit next to the Author label opens the authors dialog, where Add Author makes a
        // placeholder entry that is then selected and filled in.
        HeadlessConsole.Click(Number(screen, "button: Edit", "label: Author"));
        HeadlessConsole.Click("Add Author");
        HeadlessConsole.Click("Author (author@company.com)");
        screen = HeadlessConsole.Screen();
        HeadlessConsole.Set(Number(screen, "text box", "dialog: Edit Authors", "label: Name"), "Ann");
        HeadlessConsole.Set(Number(screen, "text box", "dialog: Edit Authors", "label: Email"), "ann@example.com");
        HeadlessConsole.Click("OK");

        screen = HeadlessConsole.Screen();
        Assert.DoesNotContain("dialog: Edit Authors", screen);
        Assert.Contains("* Ann (ann@example.com)\n", screen);
        // The new author is also stored in editor.json under the test root.
        var configs = Read(Path.Combine(TestEditor.Root, "editor.json"));
        Assert.Contains(configs["publishers"]!.AsArray(), p => p!["email"]!.GetValue<string>() == "ann@example.com" && p["name"]!.GetValue<string>() == "Ann");
        HeadlessConsole.Click("Save Changes");
        Assert.Equal("ann@example.com", Read(file)["identity"]!["publisher"]!["email"]!.GetValue<string>());
    }

    [Fact]
    public void AddedScriptsAreListedAndOpenedAndAScriptIsAddedOnce()
    {
        var a = TestEditor.WriteFile("a.py", "print('a')\n");
        var b = TestEditor.WriteFile("b.py", "print('b')\n");
        var c = TestEditor.WriteFile("c.py", "print('c')\n");
        // c.py is open in the editor when the project is created.
        var (editor, _) = CreateTools(c);

        Trigger(editor, "editor.projectAddItem");
        // Two paths joined by "|" answer the file dialog of "Add scripts".
        HeadlessConsole.Answer(a + "|" + b);
        HeadlessConsole.Click("Add scripts");
        // Clicking c.py makes it the active script for the add-script command, and the second run
        // of that command is refused.
        HeadlessConsole.Click("c.py");
        Trigger(editor, "editor.projectAddCode");
        Trigger(editor, "editor.projectAddCode");

        Assert.Contains("label: Script already exists in project", HeadlessConsole.Screen());
        // The project holds each script once, and all three are open in the editor.
        Assert.Equal(["a.py", "b.py", "c.py"], editor.ActiveProject.GetCodes().Select(code => Path.GetFileName(code.Uri.LocalPath)).Order());
        Assert.Equal(["a.py", "b.py", "c.py"], editor.Codes.Select(code => Path.GetFileName(code.Uri.LocalPath)).Order());
        // The scripts folder is expanded and lists the three scripts.
        WaitFor(@"v .*scripts\n.*a\.py\n.*b\.py\n.*c\.py\n");
    }

    /// <summary>The editor window behind the public editor.</summary>
    private static RCE Window(CodeEditor editor) => (RCE)typeof(CodeEditor).GetField("_rce", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.GetValue(editor)!;

    [Fact]
    public void ALibraryAndSharedFilesAreListedUnderLibrariesAndShared()
    {
        var (editor, file) = CreateTools();
        var library = Directory.CreateDirectory(Path.Combine(NewFolder(), "helpers")).FullName;
        File.WriteAllText(Path.Combine(library, "util.py"), "def f():\n    return 1\n");
        var one = TestEditor.WriteFile("one.png", "1");
        var two = TestEditor.WriteFile("two.png", "2");

        // As the Libraries folder's menu entry "Add Python 3 Library" hands it over.
        HeadlessConsole.Answer(library);
        // The library command is run directly with the Python 3 language, taking the folder given
        // just before as its answer.
        HeadlessConsole.Run(() =>
        {
            var rce = Window(editor);
            var python = RCE.EditableLanguages.First(l => l.Id.GetTitle() == "Python 3");
            ((ICommandWithArgs<ProjectAddLibraryCommandArgs>)rce.ActiveCommands.Find<ProjectAddLibraryCommand>()).Execute(new ProjectAddLibraryCommandArgs(editor.ActiveProject, python));
        });
        HeadlessConsole.Answer(one + "|" + two);
        Trigger(editor, "editor.projectAddResource");

        WaitFor(@"v .*Libraries\n.*helpers\n.*v .*Shared\n.*one\.png\n.*two\.png\n");
        // The library's base path may end in a slash, dropped before comparing.
        Assert.Equal(library, editor.ActiveProject.Libraries.Single().Base.LocalPath.TrimEnd('/'));
        // Expanding the library lists its scripts; a double click opens one.
        HeadlessConsole.Click("helpers");
        WaitFor(@"v .*helpers\n.*util\.py\n");
        // Two clicks on util.py make the double click that opens it.
        HeadlessConsole.Click("util.py");
        HeadlessConsole.Click("util.py");
        Assert.Equal(Path.Combine(library, "util.py"), editor.ActiveCode?.Uri.LocalPath);
        Trigger(editor, "editor.projectSave");
        // Saving writes both shared files into the project file's resources.
        Assert.Equal(2, Read(file)["resources"]!.AsArray().Count);
    }

    /// <summary>Tools with the script <paramref name="name"/> added and saved, its tab closed and the scripts folder expanded.</summary>
    private static (CodeEditor Editor, string File, string Script) ToolsWithScript(string name, string text)
    {
        var script = TestEditor.WriteFile(name, text);
        var (editor, file) = CreateTools(script);
        Trigger(editor, "editor.projectAddCode");
        Trigger(editor, "editor.projectSave");
        // Closing all tabs leaves the project tree as the only way to the script.
        HeadlessConsole.Run(editor.RemoveAllCodes);
        // The tray rebuilds its tree 250 ms after the project's last change (the save).
        Thread.Sleep(700);
        // ">" marks a collapsed folder and "v" an expanded one, so scripts is clicked only when
        // collapsed.
        if (Regex.IsMatch(WaitFor(@"[>v] .*scripts\n"), @"> .*scripts\n"))
            HeadlessConsole.Click("scripts");
        WaitFor(@"v .*scripts\n.*" + Regex.Escape(name) + "\n");
        return (editor, file, script);
    }

    [Fact]
    public void ProjectScriptsOpenFromTheCommandAndByActivation()
    {
        var (editor, _, script) = ToolsWithScript("a.py", "print('a')\n");

        // A single click only selects the item; nothing opens.
        HeadlessConsole.Click("a.py");
        Assert.Empty(editor.Codes);
        // The open-item command opens the selected script.
        Trigger(editor, "editor.projectOpenItem");
        Assert.Equal(script, editor.ActiveCode?.Uri.LocalPath);

        HeadlessConsole.Run(editor.RemoveAllCodes);
        // A double click: its first click selects the row again if the tray rebuilt its tree.
        HeadlessConsole.Click(Number(HeadlessConsole.Screen(), "a.py", "tree:"));
        HeadlessConsole.Click(Number(HeadlessConsole.Screen(), "a.py", "tree:"));
        Assert.Equal(script, editor.ActiveCode?.Uri.LocalPath);
        Assert.Contains("tab: a.py", HeadlessConsole.Screen());
    }

    [Fact]
    public void EditingAnItemRetitlesItInTheTreeAndItsTab()
    {
        var (editor, _, _) = ToolsWithScript("a.py", "print('a')\n");
        // A double click opens the script, so it has a tab to retitle.
        HeadlessConsole.Click("a.py");
        HeadlessConsole.Click("a.py");

        Trigger(editor, "editor.projectEditItem");
        var screen = HeadlessConsole.Screen();
        Assert.Contains("dialog: Edit a.py", screen);
        // The first text box in the item dialog holds its title.
        HeadlessConsole.Set(Number(screen, "text box", "dialog: Edit a.py"), "Tool A");
        HeadlessConsole.Click("OK");

        Assert.Equal("Tool A", editor.ActiveProject.GetCodes().Single().Title);
        screen = WaitFor(@"v .*scripts\n.*Tool A\n");
        Assert.Contains("tab: Tool A", screen);
    }

    [Fact]
    public void RemovingAnItemAfterYesTakesItOutOfTheTreeAndTheFile()
    {
        var (editor, file, _) = ToolsWithScript("a.py", "print('a')\n");
        // Before removal the saved file lists the one script.
        Assert.Single(Read(file)["codes"]!.AsArray());
        HeadlessConsole.Click("a.py");

        HeadlessConsole.Answer("Yes");
        Trigger(editor, "editor.projectRemoveItem");

        Assert.Empty(editor.ActiveProject.GetCodes());
        // Two spaces in place of ">" or "v" mean scripts shows no expander, as it is now empty.
        WaitFor(@"  .*scripts\n");
        // The removal reaches the file only once the project is saved.
        Trigger(editor, "editor.projectSave");
        Assert.Empty(Read(file)["codes"]!.AsArray());
    }

    [Fact]
    public void RunningAnItemPrintsToTheTerminal()
    {
        var (editor, _, _) = ToolsWithScript("x.py", "print('x')\n");
        // Another script is open: with none, the idle editor keeps its console cleared.
        HeadlessConsole.Run(() => editor.AddCode(new Uri(TestEditor.WriteFile("other.py", "pass\n"))));
        // The console is shown so the terminal's output appears on the screen.
        Trigger(editor, "editor.toggleConsole");
        HeadlessConsole.Click("x.py");
        // "* " marks the selected row, so x.py is selected before running.
        WaitFor(@"\* .*x\.py\n");

        Trigger(editor, "editor.projectRunItem");

        // The script's output "x" appears in the terminal's text area.
        WaitFor(@"label: Terminal\n.*text area.*\n *\| x\n");
    }

    /// <summary>Whether the project tray shows its modified dot (drawn, so not on the console).</summary>
    private static bool ModifiedMark(CodeEditor editor) => HeadlessConsole.Run(() =>
        ((Eto.Forms.Control)typeof(RhinoCodeEditor.Editor.Panels.Browsers.ProjectTray).GetField("_modifiedDot", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.GetValue(Window(editor).Browser.Project)!).Visible);

    [Fact]
    public void SaveClearsTheModifiedMarkAndSaveAsWritesANewFile()
    {
        var (editor, file, _) = ToolsWithScript("a.py", "print('a')\n");
        var b = TestEditor.WriteFile("b.py", "print('b')\n");
        HeadlessConsole.Run(() => editor.AddCode(new Uri(b)));
        // Adding b.py leaves the project dirty and shows the tray's modified dot.
        Trigger(editor, "editor.projectAddCode");
        Assert.Equal(StorageStatus.Dirty, Window(editor).ActiveState.ActiveProject!.LastStoredStatus);
        Assert.True(ModifiedMark(editor));

        Trigger(editor, "editor.projectSave");

        // Saving marks the project as saved, hides the dot and writes both scripts.
        Assert.Equal(StorageStatus.Saved, Window(editor).ActiveState.ActiveProject!.LastStoredStatus);
        Assert.False(ModifiedMark(editor));
        Assert.Equal(2, Read(file)["codes"]!.AsArray().Count);

        var copy = Path.Combine(NewFolder(), "Copy." + LocalProjectServer.Extension);
        HeadlessConsole.Answer(copy);
        // Save As writes the same two scripts to the new file, and the project's storage moves
        // there.
        Trigger(editor, "editor.projectSaveAs");
        Assert.Equal(2, Read(copy)["codes"]!.AsArray().Count);
        Assert.Equal(copy, editor.ActiveProject.Storage.Uri.LocalPath);
    }

    [Fact]
    public void ClosingAModifiedProjectAsksToSave()
    {
        var (editor, file, _) = ToolsWithScript("a.py", "print('a')\n");
        HeadlessConsole.Click("a.py");
        HeadlessConsole.Answer("Yes");
        // Removing the script leaves the project modified, so closing asks to save.
        Trigger(editor, "editor.projectRemoveItem");

        // Cancel keeps the project open with its tab.
        HeadlessConsole.Answer("Cancel");
        Trigger(editor, "editor.projectClose");
        Assert.NotNull(editor.ActiveProject);
        Assert.Contains("tab: Project *", HeadlessConsole.Screen());

        // A save that fails keeps the project open.
        var text = File.ReadAllText(file);
        File.Delete(file);
        Directory.CreateDirectory(file);
        HeadlessConsole.Answer("Yes");
        Trigger(editor, "editor.projectClose");
        Assert.NotNull(editor.ActiveProject);
        Directory.Delete(file);
        File.WriteAllText(file, text);

        // "No" closes without saving, so the file still lists the removed script.
        HeadlessConsole.Answer("No");
        Trigger(editor, "editor.projectClose");
        Assert.Null(editor.ActiveProject);
        var screen = HeadlessConsole.Screen();
        Assert.DoesNotContain("tab: Project", screen);
        // With the project closed, the Explorer tab is the selected one.
        Assert.Contains("tab: Explorer *", screen);
        Assert.Single(Read(file)["codes"]!.AsArray());
    }

    [Fact]
    public void PublishBuildsThePackageAndCopiesItToThePublishFolder()
    {
        var publish = NewFolder();
        // The publish folder is set before the project is made.
        Environment.SetEnvironmentVariable(LocalProjectServer.PublishVariable, publish);
        var (editor, file, _) = ToolsWithScript("a.py", "print('a')\n");
        Assert.Contains("button: Publish active project", HeadlessConsole.Screen());

        Trigger(editor, "editor.projectPublish");
        // The publish dialog is ready once it shows the Zip Package choice and the Build Package
        // button.
        var screen = WaitFor(@"\* Zip Package\n(.*\n)*.*button: Build Package\n");
        Assert.Contains("dialog: Publish Project", screen);
        HeadlessConsole.Click("Build Package");

        WaitFor(@"label: Built ");
        // The archive goes in build/Tools beside the project file, named with a 0.1 version.
        var archive = Directory.GetFiles(Path.Combine(Path.GetDirectoryName(file)!, "build", "Tools"), "Tools-0.1.*.zip").Single();
        using (var zip = System.IO.Compression.ZipFile.OpenRead(archive))
            Assert.Contains(zip.Entries, e => e.FullName == "codes/scripts/a.py");

        HeadlessConsole.Click("Build and Publish Package");
        WaitFor(@"label: Published ");
        // Publishing copies the built archive, under the same name, into the publish folder.
        Assert.True(File.Exists(Path.Combine(publish, Path.GetFileName(archive))));
    }

    [Fact]
    public void ClearingAFullPublishProgressTurnsTheTrayLabelsBack()
    {
        HeadlessConsole.Start();
        var (shown, cleared) = HeadlessConsole.Run(() =>
        {
            // A tray is built on its own, and its labels are gathered before any progress is
            // shown.
            var tray = new RhinoCodeEditor.Controls.ControlTray { Size = new Eto.Drawing.Size(400, 24) };
            var labels = tray.RightMessageTray.Items.OfType<RhinoCodeEditor.Controls.ControlTray.TrayLabel>().ToList();
            // Full progress highlights every label, and clearing the progress takes every
            // highlight off.
            tray.ShowProgress(1.0f, "Published", RhinoCodeEditor.Controls.ControlTrayMessageKind.Ok);
            var shown = labels.All(l => l.Highlighted);
            tray.ClearProgress();
            return (shown, labels.Any(l => l.Highlighted));
        });
        Assert.True(shown);
        Assert.False(cleared);
    }

    [Fact]
    public void AProjectWhoseFileIsGoneMustBeSavedBeforePublishing()
    {
        var (editor, file, _) = ToolsWithScript("a.py", "print('a')\n");
        // The project notices the lost file later, so HasStorage is polled for up to about five
        // seconds.
        File.Delete(file);
        for (var i = 0; i < 50 && editor.ActiveProject.HasStorage; i++)
            Thread.Sleep(100);
        Assert.False(editor.ActiveProject.HasStorage);

        // The console's output goes to a StringWriter and every ReadLine returns "OK", so the
        // message box is recorded and closed; both are put back in finally.
        var shown = new StringWriter();
        var (@out, readLine) = (HeadlessConsole.Out, HeadlessConsole.ReadLine);
        (HeadlessConsole.Out, HeadlessConsole.ReadLine) = (shown, () => "OK");
        try
        {
            Trigger(editor, "editor.projectPublish");
        }
        finally
        {
            (HeadlessConsole.Out, HeadlessConsole.ReadLine) = (@out, readLine);
        }
        Assert.Contains("Project must be saved before publishing", shown.ToString());
        // The publish dialog never opens for a project without a file.
        Assert.DoesNotContain("dialog: Publish Project", HeadlessConsole.Screen());
    }

    /// <summary>The screen once it matches <paramref name="pattern"/> (the project tray refreshes on a timer).</summary>
    private static string WaitFor(string pattern)
    {
        var screen = HeadlessConsole.Screen();
        // Up to 50 tries 100 ms apart, reading the screen again each time.
        for (var i = 0; i < 50 && !Regex.IsMatch(screen, pattern); i++)
        {
            Thread.Sleep(100);
            screen = HeadlessConsole.Screen();
        }
        // The screen is the failure message, so a timeout shows what was on screen.
        Assert.True(Regex.IsMatch(screen, pattern), screen);
        return screen;
    }
}
