using Eto.Drawing;
using Eto.Wpf;
using Rhino.Runtime.Code;
using Xunit;

namespace RhinoCodeEditor.Tests;

/// <summary>
/// Workspace, options, themes and the host's window and commands (W1–W2, O1–O3, O5, X2, X4, X6).
/// </summary>
public class WorkspaceJobsTests
{
    /// <summary>Opens an editor of the options as TestEditor.Open does; every other window is closed.</summary>
    static CodeEditor OpenWith(CodeEditorLaunchOptions options, params string[] files)
    {
        TestEditor.Open().EndEdit();
        var editor = HeadlessConsole.Run(() =>
        {
            foreach (var window in HeadlessConsole.Windows.ToList())
                window.Close();
            var opened = CodeEditor.Open(null, options);
            foreach (var file in files)
                opened.AddCode(new Uri(file));
            return opened;
        });
        HeadlessConsole.WaitIdle();
        return editor;
    }

    static void Trigger(CodeEditor editor, string id) => HeadlessConsole.Run(() => { editor.TriggerCommand(id); });

    [Fact]
    public void ClosingAndStartingAgainRestoresTheWorkspace()
    {
        var id = Guid.NewGuid();
        var a = TestEditor.WriteFile("a.py", "print('a')\n");
        var b = TestEditor.WriteFile("b.py", "print('b')\n");
        var folder = Path.GetDirectoryName(TestEditor.WriteFile("in_folder.py", ""));
        var editor = OpenWith(new CodeEditorLaunchOptions { Id = id }, a, b);
        HeadlessConsole.Run(() => editor.AddCode(RhinoCode.CreateCode("print('unsaved')\n")));
        HeadlessConsole.Run(() => editor.AddCode(editor.Codes.First()));
        HeadlessConsole.Answer(folder);
        Trigger(editor, "editor.explorerChangeDir");
        Trigger(editor, "editor.toggleConsole");
        HeadlessConsole.Run(() => editor.Bounds = new Rectangle(40, 50, 900, 700));
        HeadlessConsole.Run(editor.EndEdit);

        editor = OpenWith(new CodeEditorLaunchOptions { Id = id });

        var screen = HeadlessConsole.Screen();
        Assert.Equal(["a.py", "b.py", "untitled"], HeadlessConsole.Run(() => editor.Codes.Select(c => c.Title).ToArray()));
        Assert.Equal("a.py", HeadlessConsole.Run(() => editor.ActiveCode.Title));
        Assert.Contains("print('unsaved')", HeadlessConsole.Run(() => editor.Codes.Last().Text.ToString()));
        Assert.Contains("tab: a.py", screen);
        Assert.Contains("print('a')", screen);
        Assert.Contains("in_folder.py", screen);
        Assert.Contains("label: Terminal", screen);
        Assert.Equal(new Rectangle(40, 50, 900, 700), HeadlessConsole.Run(() => editor.Bounds));

        // An embedded editor of the same id starts empty.
        editor = OpenWith(new CodeEditorLaunchOptions { Id = id, Embedded = true });
        Assert.Empty(HeadlessConsole.Run(() => editor.Codes.ToArray()));
    }
}
