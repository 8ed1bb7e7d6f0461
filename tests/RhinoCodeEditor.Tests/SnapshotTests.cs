/*
 * Writes a live code into a Snapshot subclass, turns it into JSON and back with the runtime's
 * JsonStream, then creates a code from the result. The checks compare id and language, run the
 * rebuilt code, and, for a code saved in a file, make sure text the file gained later is what the
 * rebuilt code holds.
 */
using System.Text;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Serialization.Json;
using Xunit;

namespace RhinoCodeEditor.Tests;

/// <summary>
/// The project's Snapshot (src/Rhino/Runtime/Code/Serialization) keeps an open code between
/// sessions: through the runtime's JSON writer and reader, and back to a live code of the same
/// language that still runs.
/// </summary>
public class SnapshotTests
{
    private sealed class Restored : Snapshot
    {
        [DataConstructor]
        private Restored() { }

        public Restored(Code code) : base(code) { }
    }

    private static string Run(Code code)
    {
        using var output = new MemoryStream();
        // Output goes to a memory stream and errors are discarded, so the result is only the
        // printed text.
        code.Run(new RunContext { OutputStream = output, ErrorStream = Stream.Null });
        return Encoding.UTF8.GetString(output.ToArray());
    }

    [Fact]
    public void UnsavedCodeComesBackWithItsTextAndLanguage()
    {
        RhinoCode.Start();
        var code = RhinoCode.CreateCode("#! python3\nprint(6 * 7)\n");

        var json = JsonStream.Write(new Restored(code), null);
        var restored = JsonStream.Read<Restored>(json, null).CreateCode();

        Assert.Equal(code.Id, restored.Id);
        Assert.Equal(code.Language.Id.Spec.Id, restored.Language.Id.Spec.Id);
        // The restored code still runs and prints 6 * 7 = 42.
        Assert.Equal("42\n", Run(restored).Replace("\r\n", "\n"));
    }

    [Fact]
    public void SavedCodeIsReadFromItsFileWhenTheFileIsNewer()
    {
        RhinoCode.Start();
        // The file name carries a new Guid, so each run writes its own temporary file.
        var path = Path.Combine(Path.GetTempPath(), $"rce-snapshot-{Guid.NewGuid():N}.py");
        File.WriteAllText(path, "print('from file')\n");
        var code = RhinoCode.CreateCode(new Uri(path));

        var json = JsonStream.Write(new Restored(code), null);
        File.WriteAllText(path, "print('changed on disk')\n");
        // The write time is set one minute ahead so the file is newer than the snapshot taken
        // before.
        File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddMinutes(1));
        var restored = JsonStream.Read<Restored>(json, null).CreateCode();

        Assert.Equal(path, restored.Uri.LocalPath);
        // The text comes from the file on disk, not the text the snapshot captured.
        Assert.Equal("print('changed on disk')\n", (string)restored.Text);
        File.Delete(path);
    }
}
