using System.Runtime.CompilerServices;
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
    public static CodeEditor Open(params string[] files)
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
            var opened = CodeEditor.Open(null, new CodeEditorLaunchOptions { Id = Guid.NewGuid() });
            foreach (var file in files)
                opened.AddCode(new Uri(file));
            return opened;
        });
        HeadlessConsole.WaitIdle();
        return editor;
    }
}
