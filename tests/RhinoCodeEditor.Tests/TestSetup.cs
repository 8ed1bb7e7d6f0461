using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Eto.Wpf;
using Rhino.Runtime.Code;
using Xunit;

// The stand-in platform has one UI thread and one screen, shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RhinoCodeEditor.Tests;

/// <summary>
/// Opens the editor as the example host does, in a temporary root folder and on the stand-in
/// platform.
/// </summary>
internal static class TestEditor
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "rce-tests-" + Guid.NewGuid().ToString("N"));

    [ModuleInitializer]
    internal static void UseTemporaryRoot() => Environment.SetEnvironmentVariable(RhinoCode.RootVariable, Root);

    /// <summary>A file of the text in a new folder of the root.</summary>
    public static string WriteFile(string name, string text)
    {
        var folder = Directory.CreateDirectory(Path.Combine(Root, Guid.NewGuid().ToString("N"))).FullName;
        var path = Path.Combine(folder, name);
        File.WriteAllText(path, text);
        return path;
    }

    /// <summary>Opens an editor of its own workspace with the files; every other window is closed.</summary>
    public static CodeEditor Open(params string[] files) => Open(new CodeEditorLaunchOptions { Id = Guid.NewGuid() }, files);

    /// <summary>Opens an editor of the launch options with the files; every other window is closed.</summary>
    public static CodeEditor Open(CodeEditorLaunchOptions options, params string[] files)
    {
        HeadlessConsole.Start();
        RhinoCode.Start();
        while (RhinoCode.Languages.Any(l => !l.Status.IsComplete))
            Thread.Sleep(20);
        var editor = HeadlessConsole.Run(() =>
        {
            foreach (var window in HeadlessConsole.Windows.ToList())
                window.Close();
            CodeEditor.ActiveTheme = new Example.HostTheme();
            var opened = CodeEditor.Open(null, options);
            foreach (var file in files)
                opened.AddCode(new Uri(file));
            return opened;
        });
        HeadlessConsole.WaitIdle();
        return editor;
    }

    /// <summary>
    /// Triggers the command as the example host does (a statement, so that a command opening a modal
    /// dialog returns here) and waits for the UI to be idle.
    /// </summary>
    public static void Trigger(CodeEditor editor, string id)
    {
        HeadlessConsole.Run(() => { editor.TriggerCommand(id); });
        HeadlessConsole.WaitIdle();
    }

    /// <summary>The number of the first screen line that contains <paramref name="text"/>.</summary>
    public static string Number(string text)
    {
        var line = HeadlessConsole.Screen().Split('\n').First(l => l.Contains(text));
        return Regex.Match(line, @"\[(\d+)\]").Groups[1].Value;
    }

    /// <summary>The screen once it shows what <paramref name="done"/> looks for (or after 5 s).</summary>
    public static string WaitFor(Func<string, bool> done)
    {
        var screen = HeadlessConsole.Screen();
        for (var i = 0; i < 50 && !done(screen); i++)
        {
            Thread.Sleep(100);
            HeadlessConsole.WaitIdle();
            screen = HeadlessConsole.Screen();
        }
        return screen;
    }
}
