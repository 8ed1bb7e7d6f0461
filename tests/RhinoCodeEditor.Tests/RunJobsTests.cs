/*
 * Runs Python and C# scripts in the headless editor and checks their output in the terminal, the
 * side effects of run options, the compile cache, tray toggles, diagnostics and status-bar
 * notifications. Commands are triggered by id, and results are polled with WaitFor, which raises a
 * timeout carrying the screen and the log. The helpers Rce and Terminal reach the editor's private
 * window object by reflection, and the debug tests import them through a static using. HostCommand
 * stands for a command bound by the host, counting its executions instead of running anything.
 */
using System.Diagnostics;
using System.Reflection;
using System.Text;
using Eto.Forms;
using Eto.Wpf;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Text;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.Editor;
using RhinoCodeEditor.Controls;
using Xunit;
using static RhinoCodeEditor.Tests.TestEditor;

namespace RhinoCodeEditor.Tests;

/// <summary>
/// Running scripts and reading their output: run, its side effects, the compile cache, the
/// console's trays, the terminal, the problems tray and the status bar's messages.
/// </summary>
public class RunJobsTests
{
    [Fact]
    public void RunShowsTheScriptsOutputInTheClearedTerminal()
    {
        var editor = TestEditor.Open(TestEditor.WriteFile("a.py", "print(\"hello\")\n"));
        Trigger(editor, "editor.toggleTerminalTray");
        // Text written to the output stream before the run is what the run must clear away.
        HeadlessConsole.Run(() => editor.CreateOutputStream().Write(Encoding.UTF8.GetBytes("before\n")));

        Trigger(editor, "editor.runCode");

        // Only "hello\n" remains, so "before" was removed when the run started.
        WaitFor(() => Terminal(editor) == "hello\n");
        Assert.Contains("| hello", HeadlessConsole.Screen());
    }

    [Fact]
    public void CSharpRunsAndErrorsAreMarkedAndWritten()
    {
        var editor = TestEditor.Open(TestEditor.WriteFile("b.cs", "Console.WriteLine(6*7);\n"));
        Trigger(editor, "editor.runCode");
        // The C# script prints 6*7 = 42.
        WaitFor(() => Terminal(editor) == "42\n");
        // C# cannot debug: no debug trays, no Debug command.
        Assert.DoesNotContain("tab: Variables", HeadlessConsole.Screen());
        // Debug is disabled for C#, while the Python script below enables it.
        Assert.False(Rce(editor).ActiveCommands.Find("editor.debugCode").Enabled);

        // A run-time error: the notification, the line marked and the exception in the terminal.
        editor = TestEditor.Open(TestEditor.WriteFile("c.py", "x = 1\ny = 1/0\n"));
        Trigger(editor, "editor.runCode");
        WaitFor(() => Terminal(editor).Contains("ZeroDivisionError"));
        var screen = HeadlessConsole.Screen();
        Assert.Contains(">2 | y = 1/0   <- error: Traceback", screen);
        Assert.Contains("tab: Variables", screen);
        Assert.True(Rce(editor).ActiveCommands.Find("editor.debugCode").Enabled);
        Assert.Equal(ControlTrayMessageKind.Error, Rce(editor).ActiveState.ActiveNotification.NotificationKind);

        // A syntax error: the compile error the same way.
        editor = TestEditor.Open(TestEditor.WriteFile("d.py", "x = (1\nprint(x)\n"));
        Trigger(editor, "editor.runCode");
        WaitFor(() => Terminal(editor).Contains("invalid syntax"));
        Assert.Contains(">2 | print(x)   <- error: invalid syntax", HeadlessConsole.Screen());
        Assert.Equal("invalid syntax", Rce(editor).ActiveState.ActiveNotification.Message);
    }

    [Fact]
    public void AHostCommandBoundToRunRunsInsteadOfTheScript()
    {
        var editor = TestEditor.Open(TestEditor.WriteFile("a.py", "print(\"script\")\n"));
        var host = new HostCommand("editor.runCode");
        // The bound host command takes the editor.runCode id, so triggering it runs the host
        // command in place of the script.
        HeadlessConsole.Run(() => editor.BindCommand(host));

        Trigger(editor, "editor.runCode");

        WaitFor(() => host.Runs == 1);
        // The script never ran, so nothing reached the terminal.
        Assert.Equal("", Terminal(editor));
    }

    [Fact]
    public void MinimizeOnExecuteHidesTheWindowWhileTheScriptRuns()
    {
        // The script sleeps 1.5 s, long enough for the minimized window to show up on screen
        // before it finishes.
        var script = TestEditor.WriteFile("slow.py", "# async: true\nimport time\ntime.sleep(1.5)\nprint(\"done\")\n");
        var editor = Open(new CodeEditorLaunchOptions { Id = Guid.NewGuid(), MinimizeOnExecute = true, RecordUndoOnExecute = true }, script);
        var rce = Rce(editor);
        Assert.True(rce.ActiveOptions.MinimizeOnExecute);

        Trigger(editor, "editor.runCode");
        WaitFor(() => HeadlessConsole.Screen().Contains("window: Code Editor (minimized)"));
        WaitFor(() => Terminal(editor) == "done\n" && !editor.IsExecuting);
        // The window returns to normal once the run has ended.
        WaitFor(() => !HeadlessConsole.Screen().Contains("(minimized)"));

        // The toggles flip the window's options, which the next run context takes.
        Trigger(editor, "editor.toggleMinimizeOnExec");
        Trigger(editor, "editor.toggleRecordUndoOnExec");
        // Both options were launched as true, so one toggle each turns them false.
        Assert.False(rce.ActiveOptions.MinimizeOnExecute);
        Assert.False(rce.ActiveOptions.RecordUndoOnExecute);
    }

    [Fact]
    public void ExpiringTheCacheCompilesTheCSharpScriptAgain()
    {
        var editor = TestEditor.Open(TestEditor.WriteFile("cache.cs", "Console.WriteLine(1);\n"));
        // Counts the log lines that mark a compile of cache.cs, so a run served from the cache
        // adds nothing.
        int Compiles() => CountOf(RhinoCode.Logger.Text, "Compiling cache.cs");
        var before = Compiles();

        Trigger(editor, "editor.runCode");
        WaitFor(() => Terminal(editor) == "1\n");
        Trigger(editor, "editor.runCode");
        WaitFor(() => Terminal(editor) == "1\n");
        // Two runs gave one compile: the second run used the cached build.
        Assert.Equal(before + 1, Compiles());

        Trigger(editor, "editor.expireCodeCache");
        Trigger(editor, "editor.runCode");
        WaitFor(() => Terminal(editor) == "1\n");
        // Expiring the cache forces one more compile on the next run.
        Assert.Equal(before + 2, Compiles());
    }

    [Fact]
    public void EachTrayToggleShowsItsTrayAndTheShownOneHidesTheConsole()
    {
        var editor = TestEditor.Open(TestEditor.WriteFile("a.py", "print(1)\n"));
        var rce = Rce(editor);
        (string Id, string Label)[] trays =
        [
            ("editor.toggleTerminalTray", "label: Terminal"),
            ("editor.toggleDiagnosticsTray", "label: Problems"),
            ("editor.toggleBreakpointsTray", "label: Breakpoi"),
            ("editor.toggleVariablesTray", "label: Variables"),
            ("editor.toggleVariableWatchTray", "label: Watch"),
            ("editor.toggleCallStackTray", "label: Call Stack"),
        ];
        // Each toggle of a hidden tray shows it and keeps the console visible.
        foreach (var (id, label) in trays)
        {
            Trigger(editor, id);
            Assert.True(rce.ActiveOptions.ShowConsole, id);
            Assert.Contains(label, HeadlessConsole.Screen());
        }

        // The Call Stack tray is the one shown, so toggling it again hides the whole console.
        Trigger(editor, "editor.toggleCallStackTray");
        Assert.False(rce.ActiveOptions.ShowConsole);
        Assert.DoesNotContain("label: Call Stack", HeadlessConsole.Screen());

        Trigger(editor, "editor.toggleConsole");
        // Showing the console again brings back the tray that was last shown.
        Assert.Contains("label: Call Stack", HeadlessConsole.Screen());
    }

    [Fact]
    public void TheTerminalTakesTheHostsTextAndCopiesAndClearsIt()
    {
        var editor = TestEditor.Open(TestEditor.WriteFile("a.py", "print(1)\n"));
        Trigger(editor, "editor.toggleTerminalTray");
        HeadlessConsole.Run(() =>
        {
            editor.CreateOutputStream().Write(Encoding.UTF8.GetBytes("out "));
            editor.CreateErrorStream().Write(Encoding.UTF8.GetBytes("err"));
        });
        // Output and error streams write into the same terminal, giving "out err".
        Assert.Contains("| out err", HeadlessConsole.Screen());

        Trigger(editor, "editor.copyTerminal");
        // The copied text ends with a newline, and line endings are normalized so the check does
        // not depend on them.
        Assert.Equal("out err\n", HeadlessConsole.Run(() => Clipboard.Instance.Text).Replace("\r\n", "\n"));

        HeadlessConsole.Run(() => Rce(editor).Console.Terminal.TextArea.Zoom = 2f);
        Trigger(editor, "editor.resetTerminalZoom");
        // The zoom is compared to 1 with three decimal places of precision.
        Assert.Equal(1f, HeadlessConsole.Run(() => Rce(editor).Console.Terminal.TextArea.Zoom), 3);

        Trigger(editor, "editor.clearTerminal");
        Assert.Equal("", Terminal(editor));
        HeadlessConsole.Run(() => editor.CreateOutputStream().Write(Encoding.UTF8.GetBytes("again")));
        // The ClearTerminal method empties the terminal just as the clearTerminal command does.
        HeadlessConsole.Run(editor.ClearTerminal);
        Assert.Equal("", Terminal(editor));
    }

    [Fact]
    public void CaptureLineByLineShowsTheFirstLineBeforeTheScriptEnds()
    {
        var editor = TestEditor.Open(TestEditor.WriteFile("lines.py", "# async: true\nimport time\nprint(\"first\")\ntime.sleep(2)\nprint(\"second\")\n"));
        Trigger(editor, "editor.captureStdoutLineByLine");
        // After the toggle, execute builds stream their output line by line.
        Assert.Equal(BuildKind.Lines, Rce(editor).ActiveOptions.GetStreamKind(BuildKind.Execute));

        Trigger(editor, "editor.runCode");

        // "first" appears while the script is still in its 2 s sleep, so the run is still
        // executing.
        WaitFor(() => Terminal(editor) == "first\n");
        Assert.True(editor.IsExecuting);
        WaitFor(() => Terminal(editor) == "first\nsecond\n");
    }

    [Fact]
    public void TheProblemsTrayListsASyntaxErrorAndGoesToItsLine()
    {
        var editor = TestEditor.Open(TestEditor.WriteFile("d.py", "x = (1\nprint(x)\n"));

        Trigger(editor, "editor.toggleDiagnosticsTray");

        var screen = HeadlessConsole.Screen();
        // The one syntax error is counted on the Problems tab before any run.
        Assert.Contains("tab: Problems (1) *", screen);
        Assert.Contains("invalid syntax (PY16) 2:1", screen);
        HeadlessConsole.Click("invalid syntax (PY16) 2:1");
        Assert.Contains("caret 2:1", HeadlessConsole.Screen());

        // The screen read before the click still shows the error marker in the editor.
        Assert.Contains("<- error", screen);
        // Turning diagnostics off removes the error marker, and the second toggle restores it.
        Trigger(editor, "editor.toggleDiagnostics");
        Assert.DoesNotContain("<- error", HeadlessConsole.Screen());
        Trigger(editor, "editor.toggleDiagnostics");
        Assert.Contains("<- error", HeadlessConsole.Screen());
    }

    [Fact]
    public void HiddenWarningsLeaveTheListAndStayHiddenAfterARestart()
    {
        // The #warning directive gives a C# compiler warning, CS1030, with no error.
        var script = TestEditor.WriteFile("w.cs", "#warning check this\nConsole.WriteLine(1);\n");
        var editor = TestEditor.Open(script);
        Trigger(editor, "editor.toggleDiagnosticsTray");
        Assert.Contains("#warning: 'check this' (CS1030)", HeadlessConsole.Screen());

        // The hidden state is saved in editor.json under TestEditor.Root, so the finally block
        // turns warnings back on for later opens.
        try
        {
            Trigger(editor, "editor.toggleWarnings");
            Assert.DoesNotContain("CS1030", HeadlessConsole.Screen());

            // A fresh open of the same script reads the saved setting and keeps the warning
            // hidden.
            editor = TestEditor.Open(script);
            Trigger(editor, "editor.toggleDiagnosticsTray");
            Assert.DoesNotContain("CS1030", HeadlessConsole.Screen());
            Assert.Contains("\"Warnings\": false", File.ReadAllText(Path.Combine(TestEditor.Root, "editor.json")));
        }
        finally
        {
            Trigger(editor, "editor.toggleWarnings");
        }
        // After the toggle in finally the warning is listed again.
        Assert.Contains("CS1030", HeadlessConsole.Screen());
    }

    [Fact]
    public void MessagesShowInTheStatusBarAndNotificationsWaitForDismissal()
    {
        var code = TestEditor.WriteFile("a.py", "x = 1\ny = 2\n");
        var editor = TestEditor.Open(code);
        var state = Rce(editor).ActiveState;

        HeadlessConsole.Run(() => editor.ShowWarning("careful"));
        Assert.Contains("label: careful", HeadlessConsole.Screen());
        Assert.Equal(ControlTrayMessageKind.Warning, state.ActiveNotification.NotificationKind);
        // A warning has no clear button; the error below adds one.
        Assert.DoesNotContain("button: Clear active notification", HeadlessConsole.Screen());

        HeadlessConsole.Run(() => editor.NotifyError("boom"));
        Assert.Contains("label: boom", HeadlessConsole.Screen());
        Assert.Equal(ControlTrayMessageKind.Error, state.ActiveNotification.NotificationKind);
        Assert.Contains("button: Clear active notification", HeadlessConsole.Screen());
        Trigger(editor, "editor.dismissNotification");
        Assert.DoesNotContain("boom", HeadlessConsole.Screen());

        // An execute error marks its line in the editor.
        HeadlessConsole.Run(() => editor.NotifyExecuteError(editor.ActiveCode, ContextIdentity.Empty, new ExecuteException("bad y", new TextPosition(2, 1), null)));
        Assert.Contains(">2 | y = 2   <- error: bad y", HeadlessConsole.Screen());

        // Answer sets the reply to the next question prompt, so each PromptQuestion returns it.
        HeadlessConsole.Answer("Yes");
        Assert.Equal(DialogResult.Yes, HeadlessConsole.Run(() => editor.PromptQuestion("Go on?")));
        HeadlessConsole.Answer("No");
        Assert.Equal(DialogResult.No, HeadlessConsole.Run(() => editor.PromptQuestion("Go on?")));
    }

    /// <summary>
    /// Counts its executions and does nothing else, so a test can tell whether it ran in place of
    /// the built-in command.
    /// </summary>
    private sealed class HostCommand : CodeEditorCommand
    {
        public HostCommand(string id) : base(id) { }

        public int Runs { get; private set; }

        public override Task OnExecute(CommandArgs args)
        {
            Runs++;
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Reads the private _rce field by reflection; a rename of the field makes this throw.
    /// </summary>
    internal static RCE Rce(CodeEditor editor) =>
        (RCE)typeof(CodeEditor).GetField("_rce", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(editor)!;

    /// <summary>
    /// Reads the terminal's text through HeadlessConsole.Run, gives "" when the text area is not a
    /// TextArea and turns CRLF into LF so tests compare against "\n".
    /// </summary>
    internal static string Terminal(CodeEditor editor) =>
        HeadlessConsole.Run(() => ((Control)Rce(editor).Console.Terminal.TextArea) is TextArea area ? area.Text : "").Replace("\r\n", "\n");

    /// <summary>
    /// Polls the condition every 50 ms until it holds or 30 s by default pass.
    /// </summary>
    internal static void WaitFor(Func<bool> condition, int timeoutMs = 30000)
    {
        var clock = Stopwatch.StartNew();
        while (!condition())
        {
            if (clock.ElapsedMilliseconds > timeoutMs)
                throw new TimeoutException(HeadlessConsole.Screen() + "\n" + RhinoCode.Logger.Text);
            Thread.Sleep(50);
        }
        // After the condition holds, the console is waited on until idle, so the next screen read
        // sees settled text.
        HeadlessConsole.WaitIdle();
    }

    private static int CountOf(string text, string part)
    {
        var count = 0;
        // Each search restarts one character after the last match, so overlapping matches count:
        // "aa" in "aaa" counts 2.
        for (var i = text.IndexOf(part, StringComparison.Ordinal); i >= 0; i = text.IndexOf(part, i + 1, StringComparison.Ordinal))
            count++;
        return count;
    }
}
