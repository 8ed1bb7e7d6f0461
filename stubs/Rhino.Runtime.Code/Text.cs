// Stand-in for the host's code runtime (Rhino.Runtime.Code.Text): text ranges and positions,
// source copies, string helpers and text search criteria and matches.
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

    /// <summary>
    /// Parses "line:column" or "line" (column 1); both from 1.
    /// </summary>
    public static bool TryParse(string text, out TextPosition position)
    {
        position = null;
        var parts = (text ?? string.Empty).Trim().Split(':');
        if (parts.Length > 2 || !int.TryParse(parts[0].Trim(), out var line) || line < 1)
            return false;
        var column = 1;
        if (parts.Length == 2 && (!int.TryParse(parts[1].Trim(), out column) || column < 1))
            return false;
        position = new TextPosition(line, column);
        return true;
    }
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
public class TextSearchCriteria : IEquatable<TextSearchCriteria>
{
    private readonly Regex _regex;

    protected TextSearchCriteria()
    {
        SearchTerm = string.Empty;
    }

    public TextSearchCriteria(string searchTerm, bool isCaseSensitive)
    {
        SearchTerm = searchTerm ?? throw new ArgumentNullException(nameof(searchTerm));
        IsCaseSensitive = isCaseSensitive;
    }

    public TextSearchCriteria(Regex regex, bool isCaseSensitive)
    {
        _regex = regex ?? throw new ArgumentNullException(nameof(regex));
        SearchTerm = regex.ToString();
        IsCaseSensitive = isCaseSensitive;
    }

    /// <summary>
    /// No criteria: matches nothing.
    /// </summary>
    public static TextSearchCriteria None { get; } = new();

    public string SearchTerm { get; }
    public bool IsCaseSensitive { get; }
    public bool IsRegex => _regex is not null;

    /// <summary>
    /// The matches of these criteria in a text, in order; empty matches are skipped.
    /// </summary>
    internal IEnumerable<Match> Matches(string text)
    {
        if (string.IsNullOrEmpty(SearchTerm) || string.IsNullOrEmpty(text))
            return Enumerable.Empty<Match>();
        return GetRegex().Matches(text).Where(m => m.Length > 0);
    }

    internal Regex GetRegex()
    {
        var options = IsCaseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;
        return IsRegex
            ? new Regex(_regex.ToString(), (_regex.Options & ~RegexOptions.IgnoreCase) | options)
            : new Regex(Regex.Escape(SearchTerm), options);
    }

    public virtual bool Equals(TextSearchCriteria other) =>
        other is not null && SearchTerm == other.SearchTerm && IsRegex == other.IsRegex && IsCaseSensitive == other.IsCaseSensitive;

    public override bool Equals(object obj) => obj is TextSearchCriteria other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(SearchTerm, IsRegex, IsCaseSensitive);
    public static bool operator ==(TextSearchCriteria a, TextSearchCriteria b) => a is null ? b is null : a.Equals(b);
    public static bool operator !=(TextSearchCriteria a, TextSearchCriteria b) => !(a == b);

    public override string ToString() => SearchTerm;
}

/// <summary>
/// Find-and-replace criteria. With a regular expression the replace term may name groups ($1).
/// </summary>
public class TextSearchReplaceCriteria : TextSearchCriteria
{
    protected TextSearchReplaceCriteria()
    {
        ReplaceTerm = string.Empty;
    }

    public TextSearchReplaceCriteria(string searchTerm, string replaceTerm, bool isCaseSensitive) : base(searchTerm, isCaseSensitive)
    {
        ReplaceTerm = replaceTerm ?? string.Empty;
    }

    public TextSearchReplaceCriteria(Regex regex, string replaceTerm, bool isCaseSensitive) : base(regex, isCaseSensitive)
    {
        ReplaceTerm = replaceTerm ?? string.Empty;
    }

    public static new TextSearchReplaceCriteria None { get; } = new();

    public string ReplaceTerm { get; }

    /// <summary>
    /// The text that replaces a match.
    /// </summary>
    internal string Replacement(Match match) => IsRegex ? match.Result(ReplaceTerm) : ReplaceTerm;
}

/// <summary>
/// One search hit: where it starts (line:column) and the matched text.
/// </summary>
public class TextSearchMatch
{
    internal TextSearchMatch(TextPosition position, string text, int index)
    {
        Position = position;
        Text = text;
        Index = index;
    }

    public TextPosition Position { get; }
    public string Text { get; }

    /// <summary>
    /// Offset of the match in the text it was found in.
    /// </summary>
    internal int Index { get; }

    /// <summary>
    /// The matches of the criteria in a text, with their positions.
    /// </summary>
    internal static IEnumerable<(TextSearchMatch Match, Match RegexMatch)> Find(string text, TextSearchCriteria criteria)
    {
        var line = 1;
        var lineStart = 0;
        var scanned = 0;
        foreach (var m in criteria.Matches(text))
        {
            for (; scanned < m.Index; scanned++)
            {
                if (text[scanned] == '\n')
                {
                    line++;
                    lineStart = scanned + 1;
                }
            }
            yield return (new TextSearchMatch(new TextPosition(line, m.Index - lineStart + 1), m.Value, m.Index), m);
        }
    }

    public override string ToString() => $"{Position} {Text}";
}

/// <summary>
/// Other source codes a code's text can reference (for completion).
/// </summary>
public class CodeTextReferences : IEnumerable<SourceCode>
{
    private readonly object _lock = new();
    private SourceCode[] _sources = Array.Empty<SourceCode>();

    public void Set(IEnumerable<SourceCode> sources)
    {
        var copy = (sources ?? Enumerable.Empty<SourceCode>()).Where(s => s is not null).ToArray();
        lock (_lock)
            _sources = copy;
    }

    public void Clear()
    {
        lock (_lock)
            _sources = Array.Empty<SourceCode>();
    }

    public IEnumerator<SourceCode> GetEnumerator()
    {
        lock (_lock)
            return ((IEnumerable<SourceCode>)_sources).GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}
