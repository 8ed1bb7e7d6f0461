/*
 * Tests what the editor keeps between sessions and what a host can do with it. Workspaces are
 * stored per editor id and restored after EndEdit. Shared options are written to editor.json and
 * read again when that file changes on disk. Other tests cover the options dialogs, the embedded
 * layout toggles, host commands and dashboards, window events and vetoing a close, themes, and the
 * logs window. All UI work runs through HeadlessConsole.Run and is checked against the rendered
 * screen text. Embedded layout, the active theme and the dark-mode variable persist across tests,
 * so the tests that change them restore them in finally blocks.
 */
using Eto.Drawing;
using Eto.Wpf;
using Rhino.Runtime.Code;
using Xunit;
using static RhinoCodeEditor.Tests.TestEditor;

namespace RhinoCodeEditor.Tests;

/// <summary>
/// Workspace, options, themes and the host's window and commands.
/// </summary>
public class WorkspaceJobsTests
{
    [Fact]
    public void TwoNewEditorsKeepAWorkspaceEachThoughTheyLookAlike()
    {
        TestEditor.Open().EndEdit();
        var (first, second) = (Guid.NewGuid(), Guid.NewGuid());

        HeadlessConsole.Run(() =>
        {
            // Both ids are borrowed in one UI call. The test then expects two workspaces, each
            // with its own last-editor id, even though both editors are empty and alike.
            RhinoCodeEditor.Editor.RCE.BorrowWorkspace(first);
            RhinoCodeEditor.Editor.RCE.BorrowWorkspace(second);
        });

        var editors = RhinoCodeEditor.Editor.RCE.GetWorkspaces().Select(w => w.LastEditor.Id).ToList();
        Assert.Contains(first, editors);
        Assert.Contains(second, editors);
    }

    [Fact]
    public void ClosingAndStartingAgainRestoresTheWorkspace()
    {
        // The fixed id is what ties the later Open calls to the workspace this editor leaves
        // behind.
        var id = Guid.NewGuid();
        var a = TestEditor.WriteFile("a.py", "print('a')\n");
        var b = TestEditor.WriteFile("b.py", "print('b')\n");
        // Only the folder of in_folder.py is used; it becomes the explorer's directory through the
        // answer queued below.
        var folder = Path.GetDirectoryName(TestEditor.WriteFile("in_folder.py", ""));
        var editor = Open(new CodeEditorLaunchOptions { Id = id }, a, b);
        HeadlessConsole.Run(() => editor.AddCode(RhinoCode.CreateCode("print('unsaved')\n")));
        // The first code is added a second time, yet the restored list below has three entries, so
        // the duplicate does not add a tab.
        HeadlessConsole.Run(() => editor.AddCode(editor.Codes.First()));
        // The answer is queued before the trigger so that the change-dir prompt takes this folder.
        HeadlessConsole.Answer(folder);
        Trigger(editor, "editor.explorerChangeDir");
        Trigger(editor, "editor.toggleConsole");
        Trigger(editor, "editor.toggleDashboard");
        HeadlessConsole.Run(() => editor.Bounds = new Rectangle(40, 50, 900, 700));
        // The state at EndEdit is what the next Open with the same id restores: the scripts, the
        // active one, the unsaved text, the explorer folder, the console, the dashboard and the
        // bounds.
        HeadlessConsole.Run(editor.EndEdit);

        editor = Open(new CodeEditorLaunchOptions { Id = id });

        var screen = HeadlessConsole.Screen();
        // Order is kept, and the unsaved script comes back as "untitled" with its text.
        Assert.Equal(["a.py", "b.py", "untitled"], HeadlessConsole.Run(() => editor.Codes.Select(c => c.Title).ToArray()));
        Assert.Equal("a.py", HeadlessConsole.Run(() => editor.ActiveCode.Title));
        Assert.Contains("print('unsaved')", HeadlessConsole.Run(() => editor.Codes.Last().Text.ToString()));
        Assert.Contains("tab: a.py", screen);
        Assert.Contains("print('a')", screen);
        Assert.Contains("in_folder.py", screen);
        Assert.Contains("label: Terminal", screen);
        Assert.DoesNotContain("button: Edit new script", screen);
        Assert.Equal(new Rectangle(40, 50, 900, 700), HeadlessConsole.Run(() => editor.Bounds));

        // An embedded editor of the same id starts empty.
        editor = Open(new CodeEditorLaunchOptions { Id = id, Embedded = true });
        Assert.Empty(HeadlessConsole.Run(() => editor.Codes.ToArray()));

        // The dashboard turned off, and nothing else, reaches the configs file that the next process reads.
        var dashboardOff = Guid.NewGuid();
        // A fresh id gives a stored workspace whose only change is the dashboard toggle.
        editor = Open(new CodeEditorLaunchOptions { Id = dashboardOff });
        Trigger(editor, "editor.toggleDashboard");
        HeadlessConsole.Run(editor.EndEdit);
        using var configs = System.Text.Json.JsonDocument.Parse(File.ReadAllText(Path.Combine(RhinoCode.Directory, "editor.json")));
        // The path through the JSON is workspaces[].lastEditor.id, matched against the id's
        // default string form.
        var stored = configs.RootElement.GetProperty("workspaces").EnumerateArray().Single(w => w.GetProperty("lastEditor").GetProperty("id").GetString() == dashboardOff.ToString());
        Assert.False(stored.GetProperty("options").GetProperty("editorLayout").GetProperty("showDashboard").GetBoolean());
    }

    /// <summary>
    /// The value is nullable; the callers read null as false.
    /// </summary>
    static bool? Warnings(CodeEditor editor) => HeadlessConsole.Run(() => editor.GetEditingOptions().DiagnoseOptions.Warnings);

    [Fact]
    public void TwoEditorsShareTheirOptionsAndReadTheConfigsAgainWhenTheyChangeOnDisk()
    {
        var first = TestEditor.Open(TestEditor.WriteFile("one.py", "x = 1\n"));
        // A second editor opened straight through CodeEditor.Open with a new id and no scripts;
        // WaitIdle lets it finish before its options are read.
        var second = HeadlessConsole.Run(() => CodeEditor.Open(null, new CodeEditorLaunchOptions { Id = Guid.NewGuid() }));
        HeadlessConsole.WaitIdle();
        var before = Warnings(second);

        Trigger(first, "editor.toggleWarnings");
        // The toggle made in the first editor shows in the second, because the two share their
        // options.
        Assert.Equal(!(before ?? false), Warnings(second) ?? false);

        // The configs file written by another process is read again.
        var configs = Path.Combine(RhinoCode.Directory, "editor.json");
        var text = File.ReadAllText(configs);
        var warningsOn = !(Warnings(first) ?? false);
        // Writes the opposite of the first editor's current value into the file. For example, if
        // first shows true, warningsOn is false and "Warnings": true becomes "Warnings": false.
        File.WriteAllText(configs, text.Replace($"\"Warnings\": {(!warningsOn).ToString().ToLowerInvariant()}", $"\"Warnings\": {warningsOn.ToString().ToLowerInvariant()}"));
        // Polls up to 100 times at 50 ms, about 5 s, for the second editor to read the file again.
        for (var i = 0; i < 100 && (Warnings(second) ?? false) != warningsOn; i++)
            Thread.Sleep(50);
        Assert.Equal(warningsOn, Warnings(second) ?? false);
        Assert.Equal(warningsOn, Warnings(first) ?? false);

        // A wrong $schema is logged and nothing of it is loaded.
        // (The old text has the warnings the other way round.)
        File.WriteAllText(configs, text.Replace("editor.schema.v1.json", "editor.schema.v9.json"));
        // Polls for the log line for up to about 5 s.
        for (var i = 0; i < 100 && !RhinoCode.Logger.Text.Contains("Unknown configs schema \"https://schemas.example/rhinocode/editor.schema.v9.json\""); i++)
            Thread.Sleep(50);
        HeadlessConsole.WaitIdle();
        Assert.Contains("Unknown configs schema \"https://schemas.example/rhinocode/editor.schema.v9.json\"", RhinoCode.Logger.Text);
        Assert.Equal(warningsOn, Warnings(second) ?? false);
    }

    static string Configs => File.ReadAllText(Path.Combine(RhinoCode.Directory, "editor.json"));

    [Fact]
    public void TheEditorOptionsDialogAppliesAFontOnOkRestoresDefaultsAndCancelChangesNothing()
    {
        var editor = TestEditor.Open(TestEditor.WriteFile("f.py", "x = 1\n"));

        Trigger(editor, "editor.editorOptions");
        // OK writes Family and Size into the configs file and sets the font of the shared theme.
        HeadlessConsole.Set("font picker", "Courier New 14");
        HeadlessConsole.Click("OK");
        Assert.DoesNotContain("dialog: Options", HeadlessConsole.Screen());
        Assert.Contains("\"Family\": \"Courier New\",\n        \"Size\": 14", Configs);
        Assert.Equal("Courier New", RhinoCodeEditor.Editor.RCE.SharedOptions.EditorTheme.Font.Value.Family);

        Trigger(editor, "editor.editorOptions");
        Assert.Contains("font picker: Courier New 14", HeadlessConsole.Screen());
        HeadlessConsole.Set("font picker", "Arial 20");
        // Cancel leaves the stored family unchanged even though the picker showed Arial.
        HeadlessConsole.Click("Cancel");
        Assert.Contains("\"Family\": \"Courier New\"", Configs);

        Trigger(editor, "editor.editorOptions");
        HeadlessConsole.Click("Restore Defaults");
        // Restore Defaults only resets the picker; nothing is stored until OK.
        Assert.Contains("font picker: Consolas 10", HeadlessConsole.Screen());
        HeadlessConsole.Click("OK");
        // The default font is stored as none, so the editor follows the default again.
        Assert.DoesNotContain("Courier New", Configs);
        Assert.Null(RhinoCodeEditor.Editor.RCE.SharedOptions.EditorTheme.Font);
    }

    [Fact]
    public void ALanguagesModuleSearchPathIsStoredAndUsedByTheNextRun()
    {
        // The module's folder is added as a search path, so the script can import the module by
        // name.
        var modules = Path.GetDirectoryName(TestEditor.WriteFile("searched_mod.py", "where = 'found in the search path'\n"));
        var editor = TestEditor.Open(TestEditor.WriteFile("uses_mod.py", "import searched_mod\nprint(searched_mod.where)\n"));

        Trigger(editor, "editor.languageOptions");
        var screen = HeadlessConsole.Screen();
        // The dialog is for the active script's language; its autocomplete drop-down lists a
        // disabled "Not Supported" item.
        Assert.Contains("dialog: Python 3.4 Options", screen);
        Assert.Contains("label: Autocomplete\n    drop down:\n      [", screen);
        Assert.Contains("* Not Supported (disabled)", screen);
        // The answer is queued before Add New Path so the path prompt takes the modules folder.
        HeadlessConsole.Answer(modules);
        HeadlessConsole.Click("Add New Path");
        HeadlessConsole.Click("OK");

        // Trailing slashes are trimmed so the stored path compares equal to the folder from
        // GetDirectoryName.
        Assert.Contains(modules, CodeEditor.Configs.GetSearchPaths(Rhino.Runtime.Code.Languages.LanguageSpec.Python3).Select(p => p.Path.TrimEnd('/')));
        Trigger(editor, "editor.runCode");
        // Waits while the run executes, up to 200 × 50 ms, about 10 s.
        for (var i = 0; i < 200 && HeadlessConsole.Run(() => editor.IsExecuting); i++)
            Thread.Sleep(50);
        // The console is toggled only when the terminal is hidden, since toggling an open console
        // would hide the output.
        if (!HeadlessConsole.Screen().Contains("label: Terminal"))
            Trigger(editor, "editor.toggleConsole");
        Assert.Contains("found in the search path", HeadlessConsole.Screen());
    }

    [Fact]
    public void AnEmbeddedEditorsLayoutTogglesChangeWhatShows()
    {
        var editor = Open(new CodeEditorLaunchOptions { Id = Guid.NewGuid(), Embedded = true }, TestEditor.WriteFile("e.py", "x = 1\n"));
        // Each of these is triggered once in the try block, so triggering all five again in
        // finally returns the shared embedded layout to its start.
        string[] toggles = ["editor.toggleDashboard", "editor.toggleCompactDashboard", "editor.toggleCompactScriptTabs", "editor.toggleCompactBrowser", "editor.toggleCompactConsole"];
        try
        {
            // Embedded editors start compact: one script shows no tab strip, the browser and
            // console selectors sit in the status bar.
            var screen = HeadlessConsole.Screen();
            Assert.Contains("button: Debug active script", screen);
            Assert.DoesNotContain("tab: e.py", screen);
            Assert.Contains("button: Toggle search panel", screen);
            Assert.Contains("button: Toggle terminal tray", screen);

            Trigger(editor, "editor.toggleDashboard");
            Assert.DoesNotContain("button: Debug active script", HeadlessConsole.Screen());
            Trigger(editor, "editor.toggleCompactDashboard");
            Trigger(editor, "editor.toggleCompactScriptTabs");
            Assert.Contains("tab: e.py", HeadlessConsole.Screen());
            Trigger(editor, "editor.toggleCompactBrowser");
            Assert.DoesNotContain("button: Toggle search panel", HeadlessConsole.Screen());
            Trigger(editor, "editor.toggleCompactConsole");
            Assert.DoesNotContain("button: Toggle terminal tray", HeadlessConsole.Screen());
        }
        finally
        {
            // The embedded layout is shared by every embedded editor: put it back.
            foreach (var id in toggles)
                Trigger(editor, id);
        }
        // The dashboard's button is back, showing that the finally block restored the layout.
        Assert.Contains("button: Debug active script", HeadlessConsole.Screen());
    }

    /// <summary>A host's command: counts its runs and can cancel what it is bound to.</summary>
    sealed class HostCommand : CodeEditorCommand
    {
        /// <summary>
        /// The id is the command it is bound to. Under a built-in id such as editor.runCode, it
        /// runs instead of the built-in while bound. Its Description is what its button shows, for
        /// example "Host Run (host)".
        /// </summary>
        public HostCommand(string id, string title, bool cancel = false) : base(id)
        {
            Title = title;
            Description = title + " (host)";
            _cancel = cancel;
        }

        readonly bool _cancel;

        /// <summary>
        /// Counted before any await, so a run counts even when the cancel arrives later.
        /// </summary>
        public int Runs;

        /// <summary>
        /// When set, the command yields before setting Cancel, so its answer arrives after
        /// OnExecute has returned its first await.
        /// </summary>
        public bool Later;

        public override async Task OnExecute(RhinoCodeEditor.Commands.CommandArgs args)
        {
            Runs++;
            if (Later)
                await Task.Yield();
            if (_cancel)
                args.Cancel = true;
        }
    }

    [Fact]
    public void TheHostBindsTriggersAndUnbindsCommands()
    {
        var editor = TestEditor.Open(TestEditor.WriteFile("h.cs", "Console.WriteLine(\"run by the built-in\");\n"));
        // Bound under the built-in run's id, so while bound it takes that id's place.
        var run = new HostCommand("editor.runCode", "Host Run");
        var extra = new HostCommand("host.extra", "Host Extra");

        HeadlessConsole.Run(() => editor.BindCommand(run));
        HeadlessConsole.Run(() => editor.BindCommand(extra));
        // The screen is passed as the failure message so a failing run shows what was rendered.
        var s0 = HeadlessConsole.Screen(); Assert.True(s0.Contains("button: Host Run (host)"), s0);
        HeadlessConsole.Run(() => run.Enabled = false);
        Assert.Contains("button: Host Run (host) (disabled)", HeadlessConsole.Screen());
        HeadlessConsole.Run(() => run.Enabled = true);

        Trigger(editor, "editor.runCode");
        Trigger(editor, "host.extra");
        // Each host command ran once, and the built-in run did not.
        Assert.Equal((1, 1), (run.Runs, extra.Runs));

        // The picker lists the host's commands.
        HeadlessConsole.Run(() => { editor.PromptPickCommandAsync([run, extra]); });
        Assert.Contains("item: Host Extra", HeadlessConsole.Screen());
        HeadlessConsole.Run(() => HeadlessConsole.Windows.Last().Close());

        // Unbound, the id runs the built-in again.
        HeadlessConsole.Run(() => editor.UnbindCommand("editor.runCode"));
        Trigger(editor, "editor.runCode");
        for (var i = 0; i < 200 && HeadlessConsole.Run(() => editor.IsExecuting); i++)
            Thread.Sleep(50);
        Trigger(editor, "editor.toggleConsole");
        // With the host command unbound, the built-in run prints the script's output, and run.Runs
        // stays at 1.
        Assert.Contains("| run by the built-in\n", HeadlessConsole.Screen());
        Assert.Equal(1, run.Runs);
        HeadlessConsole.Run(() => editor.UnbindCommands());
        Trigger(editor, "host.extra");
        // After UnbindCommands, host.extra has no built-in behind it, so triggering it runs
        // nothing.
        Assert.Equal(1, extra.Runs);
    }

    [Fact]
    public void TheHostControlsTheWindowAndCanVetoClosing()
    {
        var editor = HeadlessConsole.Run(() =>
        {
            TestEditor.Open().EndEdit();
            // This editor is constructed directly rather than through Open, so the handlers below
            // are attached before BeginEdit shows it and the first focus event is recorded.
            return new CodeEditor(null, new CodeEditorLaunchOptions { Id = Guid.NewGuid() });
        });
        var events = new List<string>();
        HeadlessConsole.Run(() =>
        {
            editor.Stowed += (s, e) => events.Add("stowed");
            editor.Closed += (s, e) => events.Add("closed");
            editor.Moved += (s, e) => events.Add("moved");
            editor.Resized += (s, e) => events.Add($"resized {e.Size.Width}x{e.Size.Height}");
            editor.GotFocus += (s, e) => events.Add("got focus");
            editor.LostFocus += (s, e) => events.Add("lost focus");
            editor.BeginEdit();
        });
        HeadlessConsole.WaitIdle();
        Assert.True(HeadlessConsole.Run(() => editor.IsVisible));

        HeadlessConsole.Run(() => editor.Bounds = new Rectangle(10, 20, 800, 600));
        Assert.Equal(new Rectangle(10, 20, 800, 600), HeadlessConsole.Run(() => editor.Bounds));
        Assert.Contains("moved", events);
        // Setting Bounds raises both Moved and Resized, and Resized reports the new size.
        Assert.Contains("resized 800x600", events);

        // Closing a window begun for editing stows it.
        HeadlessConsole.Run(() => HeadlessConsole.Windows.Single(w => w.Title == "Code Editor").Close());
        Assert.False(HeadlessConsole.Run(() => editor.IsVisible));
        // Closing does not raise Closed here; only EndEdit does, below.
        Assert.Contains("stowed", events);

        HeadlessConsole.Run(editor.Show);
        HeadlessConsole.Run(editor.Focus);
        Assert.True(HeadlessConsole.Run(() => editor.IsVisible));
        // Shown it has the focus, stowed it loses it, shown again it has it back.
        Assert.Equal(["got focus", "lost focus", "got focus"], events.Where(e => e.EndsWith("focus")));
        HeadlessConsole.Run(editor.Hide);
        Assert.False(HeadlessConsole.Run(() => editor.IsVisible));
        HeadlessConsole.Run(editor.Show);

        // A host command bound to closing the editor can keep it open.
        var veto = new HostCommand("editor.closeEditor", "Keep Open", cancel: true);
        HeadlessConsole.Run(() => editor.BindCommand(veto));
        // The veto sets Cancel, so the close command leaves the editor visible and Closed is never
        // raised.
        Trigger(editor, "editor.closeEditor");
        Assert.Equal(1, veto.Runs);
        Assert.True(HeadlessConsole.Run(() => editor.IsVisible));
        Assert.DoesNotContain("closed", events);

        // Also when it answers later, as a host asking the user does, and the close box is used.
        veto.Later = true;
        HeadlessConsole.Run(() => HeadlessConsole.Windows.Single(w => w.Title == "Code Editor").Close());
        // WaitIdle lets the yielded veto finish before its run count and visibility are checked.
        HeadlessConsole.WaitIdle();
        Assert.Equal(2, veto.Runs);
        Assert.True(HeadlessConsole.Run(() => editor.IsVisible));

        HeadlessConsole.Run(() => editor.UnbindCommand("editor.closeEditor"));
        HeadlessConsole.Run(editor.EndEdit);
        // With the veto unbound, EndEdit closes the window and raises Closed.
        Assert.Contains("closed", events);
        Assert.DoesNotContain("window: Code Editor", HeadlessConsole.Screen());
    }

    /// <summary>A host's dashboard: a panel with a button, told the compact state it is shown in.</summary>
    sealed class HostDashboard : CodeEditorDashboard
    {
        /// <summary>
        /// The host panel holds one button, which the test looks for on screen.
        /// </summary>
        public HostDashboard() : base(new Eto.Forms.Panel { Content = new Eto.Forms.Button { Text = "Host Button" } })
        {
        }

        /// <summary>
        /// The compact flag from each refresh, in order; the last one is the current state.
        /// </summary>
        public readonly List<bool> Refreshes = [];

        protected override void OnRefresh(RhinoCodeEditor.Themes.Theme theme, bool compact) => Refreshes.Add(compact);
    }

    [Fact]
    public void AHostPanelShowsInTheDashboardAndFollowsCompactMode()
    {
        var editor = Open(new CodeEditorLaunchOptions { Id = Guid.NewGuid(), Embedded = true });
        var dashboard = new HostDashboard();
        HeadlessConsole.Run(() => editor.Dashboard = dashboard);

        Assert.Contains("button: Host Button", HeadlessConsole.Screen());
        Assert.Same(dashboard, HeadlessConsole.Run(() => editor.Dashboard));
        // The compact state the dashboard was first shown in, before the toggle.
        var compact = dashboard.Refreshes.Last();

        Trigger(editor, "editor.toggleCompactDashboard");
        try
        {
            Assert.Equal(!compact, dashboard.Refreshes.Last());
        }
        finally
        {
            // The embedded layout is shared, so the toggle is turned back.
            Trigger(editor, "editor.toggleCompactDashboard");
        }
    }

    /// <summary>The background colours of the open editor window's controls.</summary>
    static HashSet<Color> Backgrounds() => HeadlessConsole.Run(() =>
        HeadlessConsole.Windows.Where(w => w.Title == "Code Editor").SelectMany(w => w.Children).Select(c => c.BackgroundColor).ToHashSet());

    [Fact]
    public void TheHostsThemeAndDarkModeRestyleTheOpenEditors()
    {
        TestEditor.Open(TestEditor.WriteFile("t.py", "x = 1\n"));
        // Two tray backgrounds the test expects: one for the light theme and one for the dark
        // theme. The tests check which of them is present among the editor window's controls.
        var lightTray = Color.FromRgb(0xf0f0f0);
        var darkTray = Color.FromRgb(0x2d2d2d);
        Assert.Contains(lightTray, Backgrounds());
        Assert.DoesNotContain(darkTray, Backgrounds());
        try
        {
            // Another theme registered and made active restyles the open editor (dark here).
            Environment.SetEnvironmentVariable("RHINO_DARK_MODE", "1");
            // The dark-mode variable is set before the theme is made active, so the new theme
            // starts dark.
            HeadlessConsole.Run(() => CodeEditor.ActiveTheme = new Example.HostTheme("host-other", "Other"));
            Assert.Equal("host-other", HeadlessConsole.Run(() => CodeEditor.ActiveTheme.Id));
            Assert.Contains(darkTray, Backgrounds());
            Assert.DoesNotContain(lightTray, Backgrounds());

            // The host's dark mode switched off: the active theme says so and the editor follows.
            Environment.SetEnvironmentVariable("RHINO_DARK_MODE", null);
            // AppearanceChanged on the active theme is what makes the open editor restyle to
            // light.
            HeadlessConsole.Run(() => ((Example.HostTheme)CodeEditor.ActiveTheme).AppearanceChanged());
            Assert.Contains(lightTray, Backgrounds());
            Assert.DoesNotContain(darkTray, Backgrounds());
        }
        finally
        {
            // Clears the variable and sets the default host theme again, so later tests start
            // light.
            Environment.SetEnvironmentVariable("RHINO_DARK_MODE", null);
            HeadlessConsole.Run(() => CodeEditor.ActiveTheme = new Example.HostTheme());
        }
    }

    /// <summary>
    /// Reads the private field _rce by reflection. If that field is renamed, GetField returns null
    /// and the ! turns it into an exception.
    /// </summary>
    static bool LogsButtonLit(CodeEditor editor) => HeadlessConsole.Run(() =>
        ((RhinoCodeEditor.Editor.RCE)typeof(CodeEditor).GetField("_rce", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.GetValue(editor)!).Status.HasLogs);

    [Fact]
    public void TheLogsWindowFollowsTheRuntimesLoggerAndTheLogsButtonLightsOnErrors()
    {
        var editor = TestEditor.Open(TestEditor.WriteFile("fails.py", "raise ValueError('it failed here')\n"));
        Trigger(editor, "editor.openRhinoCodeLogs");
        Assert.Contains("window: RhinoCode Logs", HeadlessConsole.Screen());
        // With the logs window just opened and nothing logged since, the button is unlit.
        Assert.False(LogsButtonLit(editor));

        // A failing run logs its error.
        Trigger(editor, "editor.runCode");
        // Waits while the failing run executes, for up to about 10 s.
        for (var i = 0; i < 200 && HeadlessConsole.Run(() => editor.IsExecuting); i++)
            Thread.Sleep(50);
        HeadlessConsole.WaitIdle();
        var logs = HeadlessConsole.Screen();
        // Only the text of the newest logs window, which comes last on screen, is searched.
        logs = logs[logs.LastIndexOf("window: RhinoCode Logs")..];
        // The pattern expects an ERROR line, then two more lines, then a line carrying the
        // ValueError message.
        Assert.Matches(@"\[ERROR\] Error executing code [^\n]*\n[^\n]*\n[^\n]*ValueError: it failed here", logs);
        Assert.True(LogsButtonLit(editor));

        // Opening the logs clears the light; the host's own call opens another window.
        Trigger(editor, "editor.openRhinoCodeLogs");
        // Opening the logs from the editor unlights the button.
        Assert.False(LogsButtonLit(editor));
        var open = HeadlessConsole.Run(() => HeadlessConsole.Windows.Count(w => w.Title == "RhinoCode Logs"));
        HeadlessConsole.Run(() => CodeEditor.OpenLogs(null));
        // CodeEditor.OpenLogs(null) opens one more logs window instead of reusing the open one.
        Assert.Equal(open + 1, HeadlessConsole.Run(() => HeadlessConsole.Windows.Count(w => w.Title == "RhinoCode Logs")));
    }
}
