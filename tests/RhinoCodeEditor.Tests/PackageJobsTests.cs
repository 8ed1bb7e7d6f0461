using System.Text.RegularExpressions;
using Eto.Wpf;
using Xunit;

namespace RhinoCodeEditor.Tests;

/// <summary>
/// Packages, language runtimes and the runtime's root folder (K1–K6, O4, H8): packages come from
/// a local source folder named by RHINOCODE_PACKAGE_SOURCE.
/// </summary>
public class PackageJobsTests
{
    /// <summary>A package source holding greet-1.0 (a Python package).</summary>
    static PackageJobsTests()
    {
        var source = Path.Combine(TestEditor.Root, "package-source");
        Directory.CreateDirectory(Path.Combine(source, "greet-1.0", "greet"));
        File.WriteAllText(Path.Combine(source, "greet-1.0", "greet", "__init__.py"), "def hi():\n    return 'hello from greet'\n");
        Environment.SetEnvironmentVariable("RHINOCODE_PACKAGE_SOURCE", source);
    }

    /// <summary>Triggers the command; returns when the UI is idle, or idle in a dialog it opened.</summary>
    static void Trigger(CodeEditor editor, string id) => HeadlessConsole.Run(() => { editor.TriggerCommand(id); });

    /// <summary>The number the screen gives the first item of the kind (e.g. "text box").</summary>
    static string Number(string kind) => Regex.Match(HeadlessConsole.Screen(), $@"\[(\d+)\] {Regex.Escape(kind)}").Groups[1].Value;

    static void WaitFor(Func<bool> done)
    {
        for (var i = 0; i < 300 && !done(); i++)
            Thread.Sleep(50);
        HeadlessConsole.WaitIdle();
    }

    static string RunActive(CodeEditor editor)
    {
        Trigger(editor, "editor.runCode");
        WaitFor(() => !HeadlessConsole.Run(() => editor.IsExecuting));
        if (!HeadlessConsole.Screen().Contains("label: Terminal"))
            Trigger(editor, "editor.toggleConsole");
        return HeadlessConsole.Screen();
    }

    [Fact]
    public void InstallsAPackageIntoTheScriptsEnvironmentAndRecordsIt()
    {
        var script = TestEditor.WriteFile("uses_greet.py", "import greet\nprint(greet.hi())\n");
        var editor = TestEditor.Open(script);

        Trigger(editor, "editor.addPackage");
        // The dialog first checks for internet access (there is none) and says so in its tray.
        WaitFor(() => HeadlessConsole.Screen().Contains("Internet access is required"));
        HeadlessConsole.Click("Install");
        Assert.Contains("No packages are specified", HeadlessConsole.Screen());

        HeadlessConsole.Set(Number("text box"), "nosuchpackage");
        HeadlessConsole.Click("Install");
        // The code shows the install's error (fitted to the tray) and keeps the dialog open.
        WaitFor(() => HeadlessConsole.Screen().Contains("label: Package \"nosuchpackage\" is not in"));
        Assert.Contains("label: Package \"nosuchpackage\" is not in", HeadlessConsole.Screen());

        HeadlessConsole.Set(Number("text box"), "greet");
        HeadlessConsole.Click("Install");
        WaitFor(() => !HeadlessConsole.Screen().Contains("dialog: Install Package"));

        Assert.DoesNotContain("dialog: Install Package", HeadlessConsole.Screen());
        Assert.Contains("# r: greet\n", HeadlessConsole.Run(() => editor.ActiveCode.Text.ToString()));
        Assert.Contains("hello from greet", RunActive(editor));
    }
}
