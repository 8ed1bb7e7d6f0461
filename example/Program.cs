// The host's part: creates the Eto application on the stand-in platform, starts the runtime, opens the
// editor with the files named on the command line, then reads standard input one line at a time:
// ":" lines go to the console stand-in (":enter N TEXT" types TEXT in box N and presses Enter, ":rclick N" right-clicks
// item N, ":drag N M" drags item N onto item M), "quit" closes the editor and ends, any other line is a command id.
using Eto.Wpf;
using Example;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;
using RhinoCodeEditor;

// The stand-ins of the system programs the editor starts (file browser, shell, URL opener) come first on PATH.
Environment.SetEnvironmentVariable("PATH", Path.Combine(AppContext.BaseDirectory, "tools") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
HeadlessConsole.Start();
// The host's runtime has its languages loaded before the editor opens.
RhinoCode.Start();
while (RhinoCode.Languages.Any(l => !l.Status.IsComplete))
    Thread.Sleep(50);
var editor = HeadlessConsole.Run(() =>
{
    CodeEditor.ActiveTheme = new HostTheme();
    var opened = CodeEditor.Open(null, new CodeEditorLaunchOptions { MinimizeOnExecute = true, RecordUndoOnExecute = true });
    var uris = args.Select(file => new Uri(Path.GetFullPath(file))).ToList();
    // A file still open from the last run (kept in the workspace) is not opened twice.
    foreach (var uri in uris.Where(u => !opened.Codes.Any(c => c.Uri == u)))
        opened.AddCode(uri);
    // The first file named is the active one.
    if (opened.Codes.FirstOrDefault(c => uris.Count > 0 && c.Uri == uris[0]) is Code first)
        opened.AddCode(first);
    // The host's examples (the Examples tray): the folder named by RHINOCODE_EXAMPLES.
    if (Environment.GetEnvironmentVariable("RHINOCODE_EXAMPLES") is { Length: > 0 } examples)
    {
        var folder = new Uri(Path.GetFullPath(examples).TrimEnd('/') + "/");
        opened.ExamplesLibrary = RhinoCode.StorageSites.OfUri(folder).First().QueryFast(folder, LanguageSpec.Any);
    }
    return opened;
});

while (true)
{
    // Read only while the UI thread is idle, so that a dialog reading its answer has standard input alone.
    HeadlessConsole.WaitIdle();
    var line = Console.ReadLine();
    if (line == null)
        return 0;
    line = line.Trim();
    if (line.Length == 0)
        continue;
    if (line == "quit")
    {
        HeadlessConsole.Run(editor.EndEdit);
        return 0;
    }
    try
    {
        var space = line.IndexOf(' ');
        var command = space < 0 ? line : line[..space];
        var rest = space < 0 ? "" : line[(space + 1)..].Trim();
        switch (command)
        {
            case ":screen":
                Console.Write(HeadlessConsole.Screen());
                break;
            case ":click":
                HeadlessConsole.Click(rest);
                break;
            case ":set":
                var split = rest.IndexOf(' ');
                HeadlessConsole.Set(split < 0 ? rest : rest[..split], split < 0 ? "" : rest[(split + 1)..]);
                break;
            case ":enter":
                var at = rest.IndexOf(' ');
                HeadlessConsole.Set(at < 0 ? rest : rest[..at], (at < 0 ? "" : rest[(at + 1)..]) + "\n");
                break;
            case ":rclick":
                HeadlessConsole.RightClick(rest);
                break;
            case ":drag":
                var onto = rest.IndexOf(' ');
                HeadlessConsole.Drag(rest[..onto], rest[(onto + 1)..]);
                break;
            case ":answer":
                HeadlessConsole.Answer(rest);
                break;
            default:
                // A statement body: a command may open a modal dialog, and the line after it is its answer.
                HeadlessConsole.Run(() => { editor.TriggerCommand(line); });
                break;
        }
    }
    catch (Exception ex)
    {
        Console.WriteLine("error: " + ex.Message);
    }
}
