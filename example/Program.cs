// The host's part: creates the Eto application on the stand-in platform, starts the runtime, opens the
// editor with the files named on the command line, then reads standard input one line at a time:
// ":" lines go to the console stand-in, "quit" closes the editor and ends, any other line is a command id.
using Eto.Wpf;
using Example;
using Rhino.Runtime.Code;
using RhinoCodeEditor;

HeadlessConsole.Start();
// The desktop's URL opener is stood in for by stubs/UrlOpener/xdg-open, which prints the URL.
Environment.SetEnvironmentVariable("PATH", Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs/UrlOpener"))
    + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
// The host's runtime has its languages loaded before the editor opens.
RhinoCode.Start();
while (RhinoCode.Languages.Any(l => !l.Status.IsComplete))
    Thread.Sleep(50);
var editor = HeadlessConsole.Run(() =>
{
    CodeEditor.ActiveTheme = new HostTheme();
    var opened = CodeEditor.Open(null);
    foreach (var file in args)
        opened.AddCode(new Uri(Path.GetFullPath(file)));
    // The first file named is the active one.
    if (opened.Codes.FirstOrDefault() is Code first)
        opened.AddCode(first);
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
            case ":answer":
                HeadlessConsole.Answer(rest);
                break;
            default:
                HeadlessConsole.Run(() => { editor.TriggerCommand(line); });
                break;
        }
    }
    catch (Exception ex)
    {
        Console.WriteLine("error: " + ex.Message);
    }
}
