// Stand-in for the host's code runtime (Rhino.Runtime.Code): browsable libraries of codes, their
// paths, filters and change events.
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code;

public delegate void LibraryChangedHandler(ILibrary library);

/// <summary>
/// A library of codes rooted at a base URI (a folder URI ending with a slash). The first of
/// <see cref="GetPaths"/> is the root path; <see cref="Traverse"/> gives the sub-library of one
/// path. The defaults below serve implementers that list everything at once and raise no events.
/// </summary>
public interface ILibrary
{
    Uri Base { get; }
    LanguageSpec LanguageSpec { get; }
    IEnumerable<ILibraryPath> GetPaths();
    IEnumerable<ICode> GetCodes();

    ILibrary Traverse(ILibraryPath path) => throw new NotSupportedException($"{GetType().Name} can not be traversed");

    bool Events { get => false; set { } }

    event LibraryChangedHandler Changed { add { } remove { } }
}

/// <summary>
/// A path (folder) inside a library; its URI is relative to the library's base.
/// </summary>
public interface ILibraryPath
{
    Uri Uri { get; }

    bool IsRoot => false;

    /// <summary>
    /// The absolute URI of this path: as is when absolute, else resolved against the base.
    /// </summary>
    bool TryToAbsolute(ILibrary library, out Uri absolute) => LibraryPathDefaults.TryToAbsoluteDefault(this, library, out absolute);
}

/// <summary>
/// A folder of a library; the root's URI is <see cref="StorageExtensions.EmptyUri"/>.
/// </summary>
public class LibraryPath : ILibraryPath
{
    public LibraryPath(Uri uri) => Uri = uri ?? StorageExtensions.EmptyUri;

    public static LibraryPath Root => new(StorageExtensions.EmptyUri);

    public Uri Uri { get; }

    public bool IsRoot => Uri.OriginalString.Length == 0;

    public bool TryToAbsolute(ILibrary library, out Uri absolute) => this.TryToAbsoluteDefault(library, out absolute);

    public override bool Equals(object obj) => obj is LibraryPath other && GetType() == other.GetType() && Uri == other.Uri;
    public override int GetHashCode() => Uri.GetHashCode();

    public override string ToString() => IsRoot ? "/" : Uri.ToPath();
}

internal static class LibraryPathDefaults
{
    public static bool TryToAbsoluteDefault(this ILibraryPath path, ILibrary library, out Uri absolute)
    {
        var uri = path.Uri;
        absolute = uri is null ? null
            : uri.IsAbsoluteUri ? uri
            : library?.Base is { IsAbsoluteUri: true } b ? new Uri(b.ToDirectoryUri(), uri)
            : null;
        return absolute is not null;
    }
}

/// <summary>
/// A filter applied when a library lists (expands) a path.
/// </summary>
public interface ILibraryFilter
{
}

/// <summary>
/// Keeps the codes whose titles match the search criteria (term or regular expression) and the
/// paths that contain such codes; <see cref="Any"/> keeps everything.
/// </summary>
public class LibraryFilter : ILibraryFilter
{
    private readonly System.Text.RegularExpressions.Regex _regex;

    private LibraryFilter()
    {
    }

    public LibraryFilter(TextSearchCriteria criteria)
    {
        string term = criteria?.SearchTerm;
        if (string.IsNullOrEmpty(term))
            return;
        bool caseSensitive = criteria.IsCaseSensitive;
        bool isRegex = criteria.IsRegex;
        var options = caseSensitive ? System.Text.RegularExpressions.RegexOptions.None : System.Text.RegularExpressions.RegexOptions.IgnoreCase;
        try
        {
            _regex = new System.Text.RegularExpressions.Regex(isRegex ? term : System.Text.RegularExpressions.Regex.Escape(term), options);
        }
        catch (ArgumentException)
        {
            _regex = new System.Text.RegularExpressions.Regex(System.Text.RegularExpressions.Regex.Escape(term), options);
        }
    }

    public static LibraryFilter Any { get; } = new();

    internal bool IsAny => _regex is null;

    internal bool Matches(string title) => _regex is null || (title is not null && _regex.IsMatch(title));
}

/// <summary>
/// Orders paths by the last segment of their URIs (folder names), ignoring case.
/// </summary>
public class LibraryPathSorterByUriEndpoint : IComparer<ILibraryPath>
{
    public int Compare(ILibraryPath x, ILibraryPath y) =>
        StringComparer.OrdinalIgnoreCase.Compare(x?.Uri?.GetEndpointTitle(), y?.Uri?.GetEndpointTitle());
}

/// <summary>
/// Which library events are raised.
/// </summary>
[Flags]
public enum LibraryEventFilter
{
    None = 0,
    IncludeLibrariesModified = 1,
}
