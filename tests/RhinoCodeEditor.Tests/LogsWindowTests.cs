/*
 * Checks the logs window that RCL.Open brings up over a host form. Lines written to
 * RhinoCode.Logger before or while it is open appear with their level, closing it disposes it so a
 * later open makes a new one, and its Logs menu saves, copies and clears the text. The constructor
 * starts the headless console and registers the example host theme for each test, and Dispose
 * closes every window left open.
 */
using Eto.Forms;
using Eto.Wpf;
using Rhino.Runtime.Code;
using RhinoCodeEditor.Logger;
using RhinoCodeEditor.Themes;
using Xunit;

namespace RhinoCodeEditor.Tests;

/// <summary>
/// The logs window on the stand-in platform: it shows what the runtime's logger wrote,
/// follows new lines, and saves and clears its contents from its "Logs" menu.
/// </summary>
public class LogsWindowTests : IDisposable
{
    public LogsWindowTests()
    {
        HeadlessConsole.Start();
        // The theme is registered before any window opens.
        HeadlessConsole.Run(() => ThemeRegistry.RegisterTheme(new Example.HostTheme()));
    }

    public void Dispose() => HeadlessConsole.Run(() =>
    {
        foreach (var window in HeadlessConsole.Windows.ToList())
            window.Close();
    });

    private static void OpenLogs()
    {
        HeadlessConsole.Run(() =>
        {
            // The logs window is opened with a shown form as its owner.
            var owner = new Form { Title = "Host" };
            owner.Show();
            RCL.Open(owner);
        });
    }

    [Fact]
    public void ShowsLoggedLinesAndFollowsNewOnes()
    {
        // Logged before the window exists, so the window must show earlier lines as well as new
        // ones.
        RhinoCode.Logger.Info("logged before the window opened");
        OpenLogs();

        Assert.Contains("logged before the window opened", HeadlessConsole.Screen());

        RhinoCode.Logger.Error("logged while it is open");
        // Waiting for idle lets the new line reach the window before the screen is read.
        HeadlessConsole.WaitIdle();
        var screen = HeadlessConsole.Screen();
        Assert.Contains("RhinoCode Logs", screen);
        Assert.Contains("[ERROR] logged while it is open", screen);

    }

    [Fact]
    public void ClosingTheWindowReleasesIt()
    {
        OpenLogs();
        // The window is found by its title so the same object can be checked after it is closed.
        var first = HeadlessConsole.Run(() => HeadlessConsole.Windows.Single(w => w.Title == "RhinoCode Logs"));
        HeadlessConsole.Run(() => first.Close());
        OpenLogs();

        // The first window is disposed, and the second open makes exactly one window with that
        // title.
        Assert.True(first.IsDisposed);
        Assert.Single(HeadlessConsole.Run(() => HeadlessConsole.Windows.Where(w => w.Title == "RhinoCode Logs").ToList()));
    }

    [Fact]
    public void SavesAndClearsItsContents()
    {
        RhinoCode.Logger.Warn("a line to keep");
        OpenLogs();
        var path = Path.Combine(Path.GetTempPath(), $"rce-logs-{Guid.NewGuid():N}.log");

        // The save dialog takes this path, given before the menu item that asks for it.
        HeadlessConsole.Answer(path);
        HeadlessConsole.Click("Logs");
        HeadlessConsole.Click("Save Contents");
        HeadlessConsole.WaitIdle();
        Assert.Contains("[WARN] a line to keep", File.ReadAllText(path));

        HeadlessConsole.Click("Logs");
        HeadlessConsole.Click("Copy Contents");
        // Copy puts the same text on the clipboard, read inside Run.
        Assert.Contains("[WARN] a line to keep", HeadlessConsole.Run(() => Clipboard.Instance.Text));

        HeadlessConsole.Click("Logs");
        HeadlessConsole.Click("Clear Logs");
        HeadlessConsole.WaitIdle();
        // After clearing, even the line logged before the window opened is gone from the screen.
        Assert.DoesNotContain("a line to keep", HeadlessConsole.Screen());

        File.Delete(path);
    }
}
