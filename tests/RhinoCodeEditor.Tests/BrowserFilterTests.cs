using System.Text.RegularExpressions;
using Rhino.Runtime.Code.Serialization.Json;
using Xunit;

namespace RhinoCodeEditor.Tests;

/// <summary>
/// Browser filters are stored as an array of the abstract BrowserFilter, so BrowserFilterSerializer
/// writes each one with its type tag and reads it back.
/// </summary>
public class BrowserFilterTests
{
    private static BrowserFilter RoundTrip(BrowserFilter filter) =>
        JsonStream.Read<BrowserFilter[]>(JsonStream.Write(new[] { filter }, null), null)[0];

    [Theory]
    [InlineData(true, BrowserFilterAction.Exclude)]
    [InlineData(false, BrowserFilterAction.Include)]
    public void FilterIsWrittenWithItsTypeAndReadBack(bool exclude, BrowserFilterAction action)
    {
        var json = JsonStream.Write(new BrowserFilter[] { new RegexBrowserPathFilter(new Regex(@"\.pyc$"), exclude) }, null);
        Assert.Contains("\"type\": \"regex\"", json);
        Assert.Equal(exclude, json.Contains("excludePath"));

        var read = Assert.IsType<RegexBrowserPathFilter>(JsonStream.Read<BrowserFilter[]>(json, null)[0]);
        Assert.Equal(@"\.pyc$", read.Expression.ToString());
        Assert.Equal(action, read.Action);
    }

    [Theory]
    [InlineData("""[{"type":"regex","filter":{"pattern":"["}}]""", ".*", BrowserFilterAction.Include)]
    [InlineData("""[{"type":"regex","filter":"__pycache__"}]""", "__pycache__", BrowserFilterAction.Exclude)]
    public void StoredPatternsAreRead(string json, string expression, BrowserFilterAction action)
    {
        var read = Assert.IsType<RegexBrowserPathFilter>(JsonStream.Read<BrowserFilter[]>(json, null)[0]);
        Assert.Equal(expression, read.Expression.ToString());
        Assert.Equal(action, read.Action);
    }

    [Fact]
    public void UnknownFilterTypeReadsAsNothing()
    {
        Assert.Null(JsonStream.Read<BrowserFilter[]>("""[{"type":"glob","filter":{"pattern":"*.py"}}]""", null)[0]);
    }
}
