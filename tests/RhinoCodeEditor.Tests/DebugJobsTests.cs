using Eto.Wpf;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution.Debugging;
using RhinoCodeEditor.Editor;
using Xunit;
using static RhinoCodeEditor.Tests.RunJobsTests;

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
        HeadlessConsole.Click("5 | y = twice(x)");
        Assert.Contains("5 | y = twice(x)   (breakpoint)", HeadlessConsole.Screen());

        Trigger(editor, "editor.debugCode");

        WaitFor(() => HeadlessConsole.Screen().Contains("5 | y = twice(x)   (breakpoint)   <- paused"));
        var screen = HeadlessConsole.Screen();
        Assert.Contains("tab: Variables *", screen);
        Assert.Contains("x | 1 | int", screen);
        Assert.Equal(EditorState.DebuggingCode, Rce(editor).ActiveState.CurrentState);

        Trigger(editor, "editor.toggleBreakpointsTray");
        Assert.Contains("dbg.py:5", HeadlessConsole.Screen());
        Trigger(editor, "editor.continue");
        WaitFor(() => !editor.IsExecuting);
    }

    [Fact]
    public void StepsGoIntoOverAndOutOfAFunction()
    {
        var editor = PausedAtLine5();

        Trigger(editor, "editor.stepInto");
        WaitFor(() => HeadlessConsole.Screen().Contains("2 |     m = n * 2   <- paused"));
        Trigger(editor, "editor.stepOver");
        WaitFor(() => HeadlessConsole.Screen().Contains("3 |     return m   <- paused"));
        Trigger(editor, "editor.stepOut");
        WaitFor(() => HeadlessConsole.Screen().Contains("5 | y = twice(x)   (breakpoint)   <- paused"));
        Trigger(editor, "editor.continue");

        WaitFor(() => !editor.IsExecuting);
        Assert.Equal("2\n", Terminal(editor));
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
