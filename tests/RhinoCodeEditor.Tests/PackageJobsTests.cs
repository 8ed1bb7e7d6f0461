/*
 * Tests package installs, environment listing and reset, Python engine reload, the Python shell,
 * assembly listings and the stored root path, each through editor commands. The static constructor
 * runs once before any test in the class. It builds a local package source with two Python
 * packages and adds a tools folder to the front of PATH. It also sets the tools log variable, and
 * all of these settings are process-wide. The helpers poll instead of failing. ToolsSaid waits for
 * the tools log, WaitFor waits for a condition and then for idle, and RunActive runs the active
 * script and returns the screen with the terminal shown. TriggerAnsweringBoxes swaps the console's
 * output and input around one command.
 */
using System.Text.RegularExpressions;
using Eto.Wpf;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Languages;
using Xunit;
using static RhinoCodeEditor.Tests.TestEditor;

namespace RhinoCodeEditor.Tests;

/// <summary>
/// Packages, language runtimes and the runtime's root folder: packages come from
/// a local source folder named by RHINOCODE_PACKAGE_SOURCE.
/// </summary>
public class PackageJobsTests
{
    /// <summary>A package source holding greet-1.0 and shout-1.0 (Python packages).</summary>
    static PackageJobsTests()
    {
        // Each package is a "name-version" folder holding a package directory whose __init__.py
        // defines hi(), so "greet-1.0" provides greet with version 1.0.
        var source = Path.Combine(TestEditor.Root, "package-source");
        Directory.CreateDirectory(Path.Combine(source, "greet-1.0", "greet"));
        File.WriteAllText(Path.Combine(source, "greet-1.0", "greet", "__init__.py"), "def hi():\n    return 'hello from greet'\n");
        Directory.CreateDirectory(Path.Combine(source, "shout-1.0", "shout"));
        File.WriteAllText(Path.Combine(source, "shout-1.0", "shout", "__init__.py"), "def hi():\n    return 'HELLO FROM SHOUT'\n");
        Environment.SetEnvironmentVariable("RHINOCODE_PACKAGE_SOURCE", source);
        // The stand-ins of explorer.exe and powershell.exe (stubs/Tools) write what they were given here.
        Environment.SetEnvironmentVariable("PATH", Path.Combine(AppContext.BaseDirectory, "tools") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        // ToolsLog already has its value here, because C# runs static field initializers before
        // the static constructor body, whatever their order in the file.
        Environment.SetEnvironmentVariable("RHINOCODE_TOOLS_LOG", ToolsLog);
    }

    static readonly string ToolsLog = Path.Combine(TestEditor.Root, "tools.log");

    /// <summary>What the system programs' stand-ins were started with, once they have written it.</summary>
    static string ToolsSaid(string what)
    {
        // Polls up to 100 times at 50 ms, about five seconds, until the log exists and contains
        // the text. On timeout it still returns the log, or an empty string, and leaves the
        // failure to the caller's assertion.
        for (var i = 0; i < 100 && !(File.Exists(ToolsLog) && File.ReadAllText(ToolsLog).Contains(what)); i++)
            Thread.Sleep(50);
        return File.Exists(ToolsLog) ? File.ReadAllText(ToolsLog) : "";
    }

    /// <summary>Triggers the command and answers the message boxes it shows with OK; returns what they said.</summary>
    static string TriggerAnsweringBoxes(CodeEditor editor, string id)
    {
        // The command's message boxes print into the StringWriter and every prompt is answered
        // "OK". The finally block restores the console's writer and reader even if Trigger throws.
        var said = new StringWriter();
        var (output, input) = (HeadlessConsole.Out, HeadlessConsole.ReadLine);
        HeadlessConsole.Out = said;
        HeadlessConsole.ReadLine = () => "OK";
        try
        {
            Trigger(editor, id);
        }
        finally
        {
            (HeadlessConsole.Out, HeadlessConsole.ReadLine) = (output, input);
        }
        return said.ToString();
    }

    /// <summary>
    /// This is resolved on every access: the latest Python 3 language, then its environment with
    /// the identity "default".
    /// </summary>
    static IEnviron Python3Environ => RhinoCode.Languages.QueryLatest(LanguageSpec.Python3).Environs.OfIdentity("default");

    /// <summary>The number the screen gives the first item of the kind (e.g. "text box").</summary>
    static string Number(string kind) => Regex.Match(HeadlessConsole.Screen(), $@"\[(\d+)\] {Regex.Escape(kind)}").Groups[1].Value;

    static void WaitFor(Func<bool> done)
    {
        // Waits up to 300 times 50 ms, about fifteen seconds, with no failure on timeout, then
        // always waits for the console to go idle.
        for (var i = 0; i < 300 && !done(); i++)
            Thread.Sleep(50);
        HeadlessConsole.WaitIdle();
    }

    static string RunActive(CodeEditor editor)
    {
        Trigger(editor, "editor.runCode");
        // IsExecuting is read through Run so the check runs on the UI thread.
        WaitFor(() => !HeadlessConsole.Run(() => editor.IsExecuting));
        // The console is toggled only when no Terminal label is on screen, so an open terminal
        // stays open and the returned screen includes its output.
        if (!HeadlessConsole.Screen().Contains("label: Terminal"))
            Trigger(editor, "editor.toggleConsole");
        return HeadlessConsole.Screen();
    }

    [Fact]
    public void InstallsAPackageIntoTheScriptsEnvironmentAndRecordsIt()
    {
        // The script imports both source packages, so its output shows that both were installed.
        var script = TestEditor.WriteFile("uses_greet.py", "import greet, shout\nprint(greet.hi(), shout.hi())\n");
        var editor = TestEditor.Open(script);

        Trigger(editor, "editor.addPackage");
        // The dialog first checks for internet access (there is none) and says so in its tray.
        WaitFor(() => HeadlessConsole.Screen().Contains("Internet access is required"));
        // Install with the text box still empty is refused with a message instead of a search.
        HeadlessConsole.Click("Install");
        Assert.Contains("No packages are specified", HeadlessConsole.Screen());

        // Number resolves the first text box's screen number, and Set types into that box.
        HeadlessConsole.Set(Number("text box"), "nosuchpackage");
        HeadlessConsole.Click("Install");
        // The code shows the install's error (fitted to the tray) and keeps the dialog open.
        WaitFor(() => HeadlessConsole.Screen().Contains("label: Package \"nosuchpackage\" is not in"));
        Assert.Contains("label: Package \"nosuchpackage\" is not in", HeadlessConsole.Screen());

        // A list separated by commas is several packages, as the dialog's example shows.
        HeadlessConsole.Set(Number("text box"), "greet, shout");
        HeadlessConsole.Click("Install");
        WaitFor(() => !HeadlessConsole.Screen().Contains("dialog: Install Package"));

        Assert.DoesNotContain("dialog: Install Package", HeadlessConsole.Screen());
        // Each installed package is recorded as its own "# r:" line at the top of the script, in
        // the order the list gave them.
        Assert.StartsWith("# r: greet\n# r: shout\n", HeadlessConsole.Run(() => editor.ActiveCode.Text.ToString()));
        Assert.Contains("hello from greet HELLO FROM SHOUT", RunActive(editor));

        // A DLL reference on a C# script is only recorded in the script, below its language line.
        editor = TestEditor.Open(TestEditor.WriteFile("refs.cs", "// #! csharp\nSystem.Console.WriteLine(1);\n"));
        Trigger(editor, "editor.addPackage");
        HeadlessConsole.Click("DLL Reference");
        HeadlessConsole.Set(Number("text box"), "/libs/Library.dll");
        HeadlessConsole.Click("Add Reference");
        Assert.DoesNotContain("dialog: Install Package", HeadlessConsole.Screen());
        Assert.StartsWith("// #! csharp\n// r: /libs/Library.dll\n", HeadlessConsole.Run(() => editor.ActiveCode.Text.ToString()));
    }

    [Fact]
    public void ListsThePythonPackagesAndResetPurgesThem()
    {
        var editor = TestEditor.Open(TestEditor.WriteFile("a.py", "print(1)\n"));
        // greet is installed straight through the environment, without the dialog, so the listing
        // below has a known entry.
        Python3Environ.AddPackages(PackageSpecifierByText.QueryNuGetSpecs("greet"), null);

        Trigger(editor, "editor.listInstalledPythonPackages");
        // Listed with the packages other tests installed.
        Assert.Matches(@"=> Environ: ""default""\n(    \| .*\n)*    \| greet==1\.0\n", HeadlessConsole.Screen());

        // The reset command asks for confirmation and reports through message boxes, and the
        // helper answers all of them with OK.
        Assert.Contains("Successfully Reset Python 3. Restart Rhino!", TriggerAnsweringBoxes(editor, "editor.resetCPythonRuntime"));
        // After the reset the environment reports no packages and the package's folder is gone
        // from disk.
        Assert.Empty(((IPackageEnviron)Python3Environ).QueryPackages());
        Assert.False(Directory.Exists(Path.Combine(Python3Environ.Location, "greet")));
    }

    [Fact]
    public void ReloadingTheEngineImportsAChangedModuleAfresh()
    {
        // The module goes into the environment's own folder so the script's import resolves it
        // there.
        Directory.CreateDirectory(Python3Environ.Location);
        var module = Path.Combine(Python3Environ.Location, "reloaded_mod.py");
        File.WriteAllText(module, "value = 'first version'\n");
        var editor = TestEditor.Open(TestEditor.WriteFile("b.py", "import reloaded_mod\nprint(reloaded_mod.value)\n"));
        Assert.Contains("first version", RunActive(editor));

        File.WriteAllText(module, "value = 'second version'\n");
        // A second run without a reload still prints the old value, so the changed file was not
        // imported again.
        Assert.DoesNotContain("second version", RunActive(editor));

        Trigger(editor, "editor.reloadCPythonEngine");
        Assert.Contains("label: Successfully Reloaded Python 3", HeadlessConsole.Screen());
        Assert.Contains("second version", RunActive(editor));
    }

    [Fact]
    public void ThePythonShellStartsWithTheEnvironmentOnItsPath()
    {
        var editor = TestEditor.Open();
        Trigger(editor, "editor.openPythonShell");

        var said = ToolsSaid("powershell.exe");
        // ToolsSaid waits until the log mentions powershell.exe before the launch arguments are
        // checked.
        Assert.Contains("powershell.exe -NoLogo -NoExit", said);
        // The shell's PATH starts with the python3 folder under the runtime's root.
        Assert.Contains($"PATH={Path.Combine(RhinoCode.Directory, "languages", "python3")};", said);
    }

    [Fact]
    public void ListsTheAssembliesACSharpRunGeneratedAndThePlatformsReferences()
    {
        var editor = TestEditor.Open(TestEditor.WriteFile("c.cs", "System.Console.WriteLine(\"from C#\");\n"));
        Assert.Contains("from C#", RunActive(editor));

        Trigger(editor, "editor.listGeneratedAssemblies");
        // The header carries a count of generated assemblies, followed by indented entries.
        Assert.Matches(@"> C# \d+ Generated assemblies\n\s+\| ℛ\*", HeadlessConsole.Screen());

        Trigger(editor, "editor.listPlatformAssemblies");
        Assert.Contains("Stubs.dll", HeadlessConsole.Screen());
    }

    [Fact]
    public void TheRootPathIsStoredUsedAtTheNextStartAndReset()
    {
        // The current root is kept so the reset at the end can be compared with it.
        var root = RhinoCode.Directory;
        var moved = Directory.CreateDirectory(Path.Combine(TestEditor.Root, "moved-root")).FullName;
        var settings = Rhino.PersistentSettings.FromPlugInId(new Guid("c9cba87a-23ce-4f15-a918-97645c05cde7"));
        try
        {
            var editor = TestEditor.Open();
            // The queued folder answers the folder picker that the set-root command opens.
            HeadlessConsole.Answer(moved);
            Trigger(editor, "editor.setRhinoCodeRootPath");
            Assert.Contains("label: Scripting root changed. Restart Rhino", HeadlessConsole.Screen());
            Assert.True(settings.TryGetString("RootPath", out var stored));
            // The stored path may end in '/', so it is compared with the trailing slash removed.
            Assert.Equal(moved, stored.TrimEnd('/'));
            // The running runtime keeps its old root, and the new value takes effect only at the
            // next start.
            Assert.Equal(root, RhinoCode.Directory);

            // The next start uses it: the cache folder shown is the new root.
            editor = TestEditor.Open();
            // Opening a new editor counts as the next start and picks up the stored root.
            Assert.Equal(moved, RhinoCode.Directory.TrimEnd('/'));
            Trigger(editor, "editor.openRhinoCodeCache");
            Assert.Contains($"explorer: show {RhinoCode.Directory}", ToolsSaid("explorer:"));

            Trigger(editor, "editor.resetRhinoCodeRootPath");
            // The reset deletes the stored value, so the following open falls back to the original
            // root.
            Assert.False(settings.TryGetString("RootPath", out _));
            TestEditor.Open();
            Assert.Equal(root, RhinoCode.Directory);
        }
        finally
        {
            // Clearing the setting and restarting the runtime keeps the moved root from leaking
            // into other tests.
            settings.SetString("RootPath", null);
            RhinoCode.Start();
        }
    }
}
