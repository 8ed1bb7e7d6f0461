// Stand-in for the host's code runtime (Rhino.Runtime.Code.Text): text ranges, source copies
// and string helpers.
using System.Text.RegularExpressions;
using Rhino.Runtime.Code.Languages;

namespace Rhino.Runtime.Code.Text;

public readonly struct TextRange
{
    public TextRange(int start, int length)
    {
        Start = start;
        Length = length;
    }

    public static TextRange Empty { get; } = new(0, 0);

    public int Start { get; }
    public int Length { get; }
}

/// <summary>
/// A line and column in a text, both from 1; written "line:column".
/// </summary>
public sealed class TextPosition : IComparable<TextPosition>, IEquatable<TextPosition>
{
    public TextPosition(int line, int column)
    {
        Line = line;
        Column = column;
    }

    public static TextPosition None { get; } = new(0, 0);

    public int Line { get; }
    public int Column { get; }

    public int CompareTo(TextPosition other) => other is null ? 1 : Line != other.Line ? Line.CompareTo(other.Line) : Column.CompareTo(other.Column);
    public bool Equals(TextPosition other) => other is not null && Line == other.Line && Column == other.Column;
    public override bool Equals(object obj) => obj is TextPosition other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(Line, Column);
    public static bool operator ==(TextPosition a, TextPosition b) => a is null ? b is null : a.Equals(b);
    public static bool operator !=(TextPosition a, TextPosition b) => !(a == b);
    public static bool operator >(TextPosition a, TextPosition b) => a is not null && a.CompareTo(b) > 0;
    public static bool operator <(TextPosition a, TextPosition b) => b is not null && b.CompareTo(a) > 0;

    public override string ToString() => $"{Line}:{Column}";
}

/// <summary>
/// An in-memory copy of a code: language, title and text.
/// </summary>
public class SourceCode : Template
{
    public SourceCode(ICode code) : this(code.LanguageSpec, code.Title, code.Text)
    {
        Uri = code.Uri;
    }

    public SourceCode(LanguageSpec spec, string title, string text)
    {
        Id = Guid.NewGuid();
        LanguageSpec = spec;
        Title = title;
        Text = text;
    }

    public override Code CreateCode()
    {
        var code = GetLanguage().CreateCode(Guid.NewGuid(), Text);
        code.SetTitle(this);
        return code;
    }
}

public static class TextExtensions
{
    public static string FirstLine(this string text)
    {
        if (string.IsNullOrEmpty(text))
            return text ?? string.Empty;
        var end = text.IndexOfAny(new[] { '\r', '\n' });
        return end < 0 ? text : text[..end];
    }

    public static bool TryToRegex(this string text, out Regex regex)
    {
        try
        {
            regex = new Regex(text ?? string.Empty);
            return true;
        }
        catch (ArgumentException)
        {
            regex = null;
            return false;
        }
    }
}

/// <summary>
/// Find criteria: a term or a regular expression, and case sensitivity.
/// </summary>
public partial class TextSearchCriteria
{
}
