using System.Reflection;
using Eto.Wpf;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution.Debugging;
using RhinoCodeEditor.Editor;
using Xunit;
using static RhinoCodeEditor.Tests.RunJobsTests;
using static RhinoCodeEditor.Tests.TestEditor;

namespace RhinoCodeEditor.Tests;

/// <summary>
/// Debugging Python scripts: breakpoints set in the gutter, pausing, stepping, stopping, the
/// exception policy, variables, call stack, watch expressions, context locks and reset.
/// </summary>
public class DebugJobsTests
{
    private const string Script = "def twice(n):\n    m = n * 2\n    return m\nx = 1\ny = twice(x)\nprint(y)\n";

    [Fact]
    public void DebugPausesAtAGutterBreakpoint()
    {
        var editor = TestEditor.Open(TestEditor.WriteFile("dbg.py", Script));
        // A click on a line's screen text sets a breakpoint there, which the screen shows by the
        // "(breakpoint)" suffix on that line.
        HeadlessConsole.Click("5 | y = twice(x)");
        Assert.Contains("5 | y = twice(x)   (breakpoint)", HeadlessConsole.Screen());
        Assert.Contains("button: Debug active script", HeadlessConsole.Screen());

        Trigger(editor, "editor.debugCode");

        WaitFor(() => HeadlessConsole.Screen().Contains("5 | y = twice(x)   (breakpoint)   <- paused"));
        var screen = HeadlessConsole.Screen();
        // At the pause the Variables tab carries the '*' marker and lists the module-level x as
        // name, value and type.
        Assert.Contains("tab: Variables *", screen);
        Assert.Contains("x | 1 | int", screen);
        Assert.Equal(EditorState.DebuggingCode, Rce(editor).ActiveState.CurrentState);
        // The debugger switched to Variables: the Terminal shortcut switches back, it does not hide.
        Trigger(editor, "editor.toggleTerminalTray");
        Assert.Contains("label: Terminal", HeadlessConsole.Screen());

        // The breakpoints tray lists the breakpoint as file name and line.
        Trigger(editor, "editor.toggleBreakpointsTray");
        Assert.Contains("dbg.py:5", HeadlessConsole.Screen());
        // The dashboard's run button is the Continue button while paused.
        var paused = TestEditor.WaitFor(s => s.Contains("button: Continue debugging"));
        // The screen is read once into paused so both checks see the same text, and that text is
        // the failure message.
        Assert.True(paused.Contains("button: Continue debugging") && !paused.Contains("Debug active script"), paused);
        HeadlessConsole.Click("Continue debugging");
        // No other breakpoint is set, so Continue lets the script run to its end.
        WaitFor(() => !editor.IsExecuting);
    }

    [Fact]
    public void StepsGoIntoOverAndOutOfAFunction()
    {
        var editor = PausedAtLine5();

        Trigger(editor, "editor.stepInto");
        WaitFor(() => HeadlessConsole.Screen().Contains("2 |     m = n * 2   <- paused"));
        // Step over runs m = n * 2 and stops on the next line of the same function.
        Trigger(editor, "editor.stepOver");
        WaitFor(() => HeadlessConsole.Screen().Contains("3 |     return m   <- paused"));
        Trigger(editor, "editor.stepOut");
        WaitFor(() => HeadlessConsole.Screen().Contains("5 | y = twice(x)   (breakpoint)   <- paused"));
        Trigger(editor, "editor.continue");

        WaitFor(() => !editor.IsExecuting);
        Assert.Equal("2\n", Terminal(editor));
    }

    [Fact]
    public void StopEndsTheScriptAndDisconnectRunsItToTheEnd()
    {
        var editor = PausedAtLine5();
        Trigger(editor, "editor.stop");
        WaitFor(() => RhinoCode.Logger.Text.Contains("Debugging stopped manually"));
        Assert.Equal("", Terminal(editor));

        // Run To End: the breakpoint on line 6 is passed by.
        HeadlessConsole.Click("6 | print(y)");
        Trigger(editor, "editor.debugCode");
        WaitFor(() => HeadlessConsole.Screen().Contains("5 | y = twice(x)   (breakpoint)   <- paused"));
        Trigger(editor, "editor.disconnect");
        WaitFor(() => !editor.IsExecuting);
        Assert.Equal("2\n", Terminal(editor));

        // Closing the editor while paused ends the run first; the breakpoints come back.
        var id = Guid.NewGuid();
        editor = Open(new CodeEditorLaunchOptions { Id = id }, TestEditor.WriteFile("close.py", Script));
        HeadlessConsole.Click("5 | y = twice(x)");
        Trigger(editor, "editor.debugCode");
        WaitFor(() => HeadlessConsole.Screen().Contains("<- paused"));
        HeadlessConsole.Run(editor.EndEdit);
        Open(new CodeEditorLaunchOptions { Id = id });
        Assert.Contains("5 | y = twice(x)   (breakpoint)", HeadlessConsole.Screen());
    }

    [Fact]
    public void TheBreakpointsTrayListsDisablesTogglesAndClearsBreakpoints()
    {
        var editor = TestEditor.Open(TestEditor.WriteFile("dbg.py", Script));
        HeadlessConsole.Click("2 |     m = n * 2");
        HeadlessConsole.Click("5 | y = twice(x)");
        Trigger(editor, "editor.toggleBreakpointsTray");
        var screen = HeadlessConsole.Screen();
        Assert.True(screen.IndexOf("dbg.py:2:1") < screen.IndexOf("dbg.py:5:1"));

        // Disabled, they do not pause the run.
        Trigger(editor, "editor.toggleBreakpoints");
        Assert.Contains("5 | y = twice(x)   (breakpoint, disabled)", HeadlessConsole.Screen());
        Trigger(editor, "editor.debugCode");
        WaitFor(() => !editor.IsExecuting && Terminal(editor) == "2\n");

        // The selected one alone is toggled.
        HeadlessConsole.Click("tab: Breakpoints");
        // Selecting the line-5 row decides which breakpoint the next command changes.
        HeadlessConsole.Click("dbg.py:5:1");
        Trigger(editor, "editor.toggleSelectedBreakpoints");
        screen = HeadlessConsole.Screen();
        Assert.Contains("5 | y = twice(x)   (breakpoint)", screen);
        Assert.Contains("2 |     m = n * 2   (breakpoint, disabled)", screen);

        // With every entry removed, the Remove all button has nothing to act on and shows as
        // disabled.
        Trigger(editor, "editor.clearBreakpoints");
        Assert.DoesNotContain("dbg.py:", HeadlessConsole.Screen());
        Assert.Contains("button: Remove all breakpoints (disabled)", HeadlessConsole.Screen());
    }

    [Fact]
    public void ThePauseOnExceptionPolicyCyclesAndDecidesWhereTheRunPauses()
    {
        var editor = TestEditor.Open(TestEditor.WriteFile("raise.py", "try:\n    1/0\nexcept ZeroDivisionError:\n    pass\nz = 1/0\n"));
        var state = Rce(editor).ActiveState;

        // Unhandled (default): only the uncaught exception pauses.
        Trigger(editor, "editor.debugCode");
        // While paused on the uncaught exception the run is still executing and waits for
        // continue.
        WaitFor(() => HeadlessConsole.Screen().Contains("5 | z = 1/0   <- error: ZeroDivisionError"));
        Assert.True(editor.IsExecuting);
        Trigger(editor, "editor.continue");
        WaitFor(() => !editor.IsExecuting);

        // Any: the caught one pauses too.
        Trigger(editor, "editor.togglePauseOnExceptionPolicy");
        // One toggle moves the policy from Default to PauseOnAny.
        Assert.Equal(DebugPauseOnExceptionPolicy.PauseOnAny, state.PauseOnExceptionPolicy);
        Trigger(editor, "editor.debugCode");
        WaitFor(() => HeadlessConsole.Screen().Contains("2 |     1/0   <- error: ZeroDivisionError"));
        Trigger(editor, "editor.continue");
        WaitFor(() => HeadlessConsole.Screen().Contains("5 | z = 1/0   <- error: ZeroDivisionError"));
        Trigger(editor, "editor.continue");
        WaitFor(() => !editor.IsExecuting);

        // None: the run ends with its error.
        Trigger(editor, "editor.togglePauseOnExceptionPolicy");
        // A second toggle gives NoPause: neither exception stops the run.
        Assert.Equal(DebugPauseOnExceptionPolicy.NoPause, state.PauseOnExceptionPolicy);
        Trigger(editor, "editor.debugCode");
        WaitFor(() => Terminal(editor).Contains("ZeroDivisionError") && !editor.IsExecuting);
        Trigger(editor, "editor.togglePauseOnExceptionPolicy");
        // A third toggle returns to Default, so the policy cycles through three values.
        Assert.Equal(DebugPauseOnExceptionPolicy.Default, state.PauseOnExceptionPolicy);
    }

    [Fact]
    public void VariablesAndTheCallStackShowThePausedFrames()
    {
        var editor = PausedAtLine5();
        Trigger(editor, "editor.stepInto");
        // Inside twice the Variables tray shows the function's frame: n is 1.
        WaitFor(() => HeadlessConsole.Screen().Contains("<- paused") && HeadlessConsole.Screen().Contains("n | 1 | int"));
        Trigger(editor, "editor.stepOver");
        WaitFor(() => HeadlessConsole.Screen().Contains("m | 2 | int"));

        Trigger(editor, "editor.toggleCallStackTray");
        var screen = HeadlessConsole.Screen();
        // The innermost frame, twice, is listed above its caller <module>.
        Assert.True(screen.IndexOf("  twice") < screen.IndexOf("  <module>"));
        // Selecting the <module> frame switches the Variables tray to that frame's names, where x
        // is 1.
        HeadlessConsole.Click("<module>");
        Trigger(editor, "editor.toggleVariablesTray");
        screen = HeadlessConsole.Screen();
        Assert.Contains("x | 1 | int", screen);
        // Non-public names stay out of the tray until togglePrivateScopeVars shows their group.
        Assert.DoesNotContain("> <non-public>", screen);

        Trigger(editor, "editor.togglePrivateScopeVars");
        HeadlessConsole.Click("<non-public>");
        // Expanding the group shows __file__ with a quoted string value.
        Assert.Contains("__file__ | '", HeadlessConsole.Screen());
        Trigger(editor, "editor.collapseVariablesTray");
        // Collapsing the tray folds the group again, hiding __file__.
        Assert.DoesNotContain("__file__ | ", HeadlessConsole.Screen());

        Trigger(editor, "editor.continue");
        WaitFor(() => !editor.IsExecuting);
    }

    [Fact]
    public void WatchExpressionsAreEvaluatedAtEachPause()
    {
        var editor = TestEditor.Open(TestEditor.WriteFile("watch.py", "x = 1\nx = 5\nprint(x)\n"));
        HeadlessConsole.Click("2 | x = 5");
        Trigger(editor, "editor.debugCode");
        WaitFor(() => HeadlessConsole.Screen().Contains("<- paused"));

        Trigger(editor, "editor.toggleVariableWatchTray");
        Trigger(editor, "editor.addWatchExpression");
        HeadlessConsole.Set("cell", "x*2");
        // The new watch is evaluated as soon as its text is set: x is 1, so x*2 is 2.
        Assert.Contains("x*2 | 2 | int", HeadlessConsole.Screen());
        Trigger(editor, "editor.stepOver");
        WaitFor(() => HeadlessConsole.Screen().Contains("x*2 | 10 | int"));

        Trigger(editor, "editor.clearWatchExpressions");
        Assert.DoesNotContain("x*2", HeadlessConsole.Screen());
        Trigger(editor, "editor.continue");
        WaitFor(() => !editor.IsExecuting);
    }

    [Fact]
    public void StepsActOnlyOnLockedContexts()
    {
        var editor = PausedAtLine5();
        var rce = Rce(editor);
        // Showing context locks turns on the lock state that decides which contexts the step
        // commands act on.
        Trigger(editor, "editor.toggleShowContextLocks");
        Assert.True(rce.ActiveState.ShowContextLocks);

        // A context other than the paused run's is locked: continue leaves the run paused.
        HeadlessConsole.Run(() => LockToggled(rce, new Rhino.Runtime.Code.Execution.ContextIdentity("other")));
        Trigger(editor, "editor.continue");
        // There is no state change to wait for, so a fixed 300 ms sleep gives continue time to act
        // before the run is checked to be still paused.
        Thread.Sleep(300);
        Assert.True(editor.IsExecuting);
        Assert.Contains("<- paused", HeadlessConsole.Screen());

        // The run's own context locked too: continue goes on.
        HeadlessConsole.Run(() => LockToggled(rce, editor.ActiveCode.DebugControls.Results.CurrentContext));
        Trigger(editor, "editor.continue");
        WaitFor(() => !editor.IsExecuting);
        Assert.Equal("2\n", Terminal(editor));
    }

    [Fact]
    public void ResetClearsTheDebuggerTraysAndDisablesItself()
    {
        var editor = PausedAtLine5();
        // A watch is added while paused, so the trays hold results when the run ends.
        Trigger(editor, "editor.toggleVariableWatchTray");
        Trigger(editor, "editor.addWatchExpression");
        HeadlessConsole.Set("cell", "x*2");
        Trigger(editor, "editor.continue");
        WaitFor(() => !editor.IsExecuting);
        Trigger(editor, "editor.toggleCallStackTray");
        // The call stack still holds one entry after the run has ended, which is what reset must
        // remove.
        Assert.Contains("Call Stack (1 Items)", HeadlessConsole.Screen());

        Trigger(editor, "editor.resetDebuggerResults");

        // Reset removes the leftover call stack, the variable x = 1 and the watch's last value 2.
        Assert.DoesNotContain("Call Stack (1 Items)", HeadlessConsole.Screen());
        Trigger(editor, "editor.toggleVariablesTray");
        Assert.DoesNotContain("x | 1 | int", HeadlessConsole.Screen());
        Trigger(editor, "editor.toggleVariableWatchTray");
        Assert.DoesNotContain("x*2 | 2 | int", HeadlessConsole.Screen());
        // With the results cleared, the reset command has nothing left to act on and is disabled.
        Assert.False(Rce(editor).ActiveCommands.Find("editor.resetDebuggerResults").Enabled);
    }

    /// <summary>A click on a call-stack entry's lock (a drawn icon the console cannot reach).</summary>
    private static void LockToggled(RCE rce, Rhino.Runtime.Code.Execution.ContextIdentity context)
    {
        // The view is taken from the call-stack tray of the console passed in.
        var view = rce.Console.CallStack.DebugView;
        // Reflection reads the private ContextLockToggled field; if it is renamed or holds no
        // handler, the null-forgiving chain throws instead of doing nothing.
        var handler = (Delegate)view.GetType().GetField("ContextLockToggled", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(view)!;
        // DynamicInvoke passes the context to every handler on the delegate, as a click on that
        // frame's lock would.
        handler.DynamicInvoke(context);
    }

    private static CodeEditor PausedAtLine5()
    {
        var editor = TestEditor.Open(TestEditor.WriteFile("dbg.py", Script));
        HeadlessConsole.Click("5 | y = twice(x)");
        Trigger(editor, "editor.debugCode");
        WaitFor(() => HeadlessConsole.Screen().Contains("<- paused"));
        return editor;
    }
}
