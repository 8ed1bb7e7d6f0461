// The host's part: creates the Eto application on the stand-in platform, then reads standard input one
// line at a time: ":" lines go to the console stand-in, "quit" ends.
using Eto.Wpf;

HeadlessConsole.Start();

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
        return 0;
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
                Console.WriteLine("unknown command: " + line);
                break;
        }
    }
    catch (Exception ex)
    {
        Console.WriteLine("error: " + ex.Message);
    }
}
