// Stand-in for the host's code runtime (Rhino.Runtime.Code.Editing): edit contexts' events and
// validated fields, and the help libraries of the editor.
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Editing;

public delegate void ValidatedContextHandler(IValidatedContext context);

/// <summary>
/// A field whose content is validated.
/// </summary>
public interface IValidatedContext
{
    Result Result { get; }
    event ValidatedContextHandler Edited;
}

public delegate void EditContextHandler<TArgs>(TArgs args);

public class EditorContextMenuEventArgs : EventArgs
{
    public EditorContextMenuEventArgs(TextRange range, int x, int y)
    {
        Range = range;
        X = x;
        Y = y;
    }

    public TextRange Range { get; }
    public int X { get; }
    public int Y { get; }
}

public class EditorContextOpenCodeArgs : EventArgs
{
    public EditorContextOpenCodeArgs(Template template) => Template = template;

    public Template Template { get; }
}

/// <summary>
/// A help library: a tree of paths (namespaces, types) and entries (members) under one root path.
/// A path shows its children once expanded, filtered by the filter it was expanded with.
/// </summary>
public class EditorLibrary : ILibrary
{
    private readonly object _lock = new();

    public EditorLibrary(string name, Uri baseUri, LanguageSpec spec)
    {
        Name = name;
        Base = baseUri;
        LanguageSpec = spec ?? LanguageSpec.Any;
        Root = new EditorLibraryPath(baseUri, name, null) { IsRoot = true };
    }

    public string Name { get; }
    public Uri Base { get; }
    public LanguageSpec LanguageSpec { get; }
    public Version Version { get; init; } = new();
    public bool IsLegacy { get; init; }

    /// <summary>
    /// The root path, to which the library's content is added.
    /// </summary>
    public EditorLibraryPath Root { get; }

    public IEnumerable<EditorLibraryPath> Paths => new[] { Root };

    /// <summary>
    /// Change notifications on or off; a help library does not change once built.
    /// </summary>
    public bool Events { get; set; }

    public IEnumerable<ILibraryPath> GetPaths() => Root.AllPaths.Prepend(Root);
    public IEnumerable<ICode> GetCodes() => Root.AllEntries;

    public ILibrary Traverse(ILibraryPath path)
    {
        var library = new EditorLibrary(Name, Base, LanguageSpec) { Version = Version, IsLegacy = IsLegacy };
        if (path is EditorLibraryPath source)
        {
            foreach (var child in source.ChildPaths)
                library.Root.Add(child);
            foreach (var entry in source.ChildEntries)
                library.Root.Add(entry);
        }
        return library;
    }

    public bool IsExpanded(EditorLibraryPath path)
    {
        lock (_lock)
            return path?.Expanded ?? false;
    }

    public void Expand(EditorLibraryPath path, EditorLibraryFilter filter)
    {
        if (path is null)
            return;
        filter ??= EditorLibraryFilter.AnyEntry;
        lock (_lock)
        {
            path.Shown = (path.ChildPaths.Where(filter.Passes).ToArray(), path.ChildEntries.Where(filter.Passes).ToArray());
            path.Expanded = true;
        }
    }

    public void Reduce(EditorLibraryPath path)
    {
        if (path is null)
            return;
        lock (_lock)
        {
            path.Shown = (Array.Empty<EditorLibraryPath>(), Array.Empty<EditorLibraryEntry>());
            path.Expanded = false;
        }
    }

    public override string ToString() => Name;
}

/// <summary>
/// A node of a help library. <see cref="Paths"/> and <see cref="Entries"/> are the children shown
/// once the library expanded it; <see cref="Add(EditorLibraryPath)"/> builds the content.
/// </summary>
public class EditorLibraryPath : ILibraryPath
{
    private readonly List<EditorLibraryPath> _paths = new();
    private readonly List<EditorLibraryEntry> _entries = new();

    public EditorLibraryPath(Uri uri) : this(uri, uri?.ToString(), null)
    {
    }

    public EditorLibraryPath(Uri uri, string title, EditorLibraryCard card)
    {
        Uri = uri;
        Title = title;
        Card = card;
    }

    public Uri Uri { get; }
    public string Title { get; }
    public EditorLibraryCard Card { get; }
    public bool IsRoot { get; internal set; }

    public System.Collections.IEnumerable Paths => Shown.Paths;
    public System.Collections.IEnumerable Entries => Shown.Entries;

    internal bool Expanded { get; set; }
    internal (EditorLibraryPath[] Paths, EditorLibraryEntry[] Entries) Shown { get; set; } = (Array.Empty<EditorLibraryPath>(), Array.Empty<EditorLibraryEntry>());
    internal IEnumerable<EditorLibraryPath> ChildPaths => _paths;
    internal IEnumerable<EditorLibraryEntry> ChildEntries => _entries;
    internal IEnumerable<EditorLibraryPath> AllPaths => _paths.SelectMany(p => p.AllPaths.Prepend(p));
    internal IEnumerable<EditorLibraryEntry> AllEntries => _entries.Concat(_paths.SelectMany(p => p.AllEntries));

    public void Add(EditorLibraryPath path) => _paths.Add(path);
    public void Add(EditorLibraryEntry entry) => _entries.Add(entry);

    public bool TryToAbsolute(ILibrary library, out Uri uri)
    {
        uri = Uri is null ? null
            : Uri.IsAbsoluteUri ? Uri
            : library?.Base is { IsAbsoluteUri: true } baseUri ? new Uri(baseUri, Uri) : null;
        return uri is not null;
    }

    public override string ToString() => Title;
}

/// <summary>
/// A leaf of a help library (an API member), previewable as a code: its title and description.
/// </summary>
public class EditorLibraryEntry : SourceCode
{
    public EditorLibraryEntry(EditorLibrary library, EditorLibraryCard card, EditorLibraryAttribute attribute)
        : base(library?.LanguageSpec ?? LanguageSpec.Any, card?.Title, card?.Description)
    {
        Library = library;
        Card = card;
        Attribute = attribute;
    }

    public EditorLibrary Library { get; }
    public EditorLibraryCard Card { get; }
    public EditorLibraryAttribute Attribute { get; }
}

/// <summary>
/// The documentation of a help path or entry.
/// </summary>
public class EditorLibraryCard
{
    public EditorLibraryCard(string title, string description, UriSet helpUrl)
    {
        Title = title;
        Description = description;
        HelpURL = helpUrl;
    }

    public string Title { get; }
    public string Description { get; }
    public UriSet HelpURL { get; }
}

/// <summary>
/// A tag of a help entry.
/// </summary>
public readonly struct EditorLibraryAttribute
{
}

/// <summary>
/// Filters the children shown when a help path is expanded: an entry passes when its title or
/// description matches the criteria, a path when it or anything under it passes.
/// </summary>
public sealed class EditorLibraryFilter : ILibraryFilter, IEquatable<EditorLibraryFilter>
{
    private EditorLibraryFilter()
    {
    }

    public EditorLibraryFilter(TextSearchCriteria criteria) => Criteria = criteria ?? TextSearchCriteria.None;

    /// <summary>
    /// No filter: every child is shown.
    /// </summary>
    public static EditorLibraryFilter AnyEntry { get; } = new();

    public TextSearchCriteria Criteria { get; }

    internal bool Passes(EditorLibraryEntry entry) =>
        Criteria is null || Matches(entry.Card?.Title ?? entry.Title) || Matches(entry.Card?.Description);

    internal bool Passes(EditorLibraryPath path) =>
        Criteria is null || Matches(path.Title) || path.ChildEntries.Any(Passes) || path.ChildPaths.Any(Passes);

    private bool Matches(string text) => text is not null && Criteria.Matches(text).Any();

    public bool Equals(EditorLibraryFilter other) => other is not null && Equals(Criteria, other.Criteria);
    public override bool Equals(object obj) => obj is EditorLibraryFilter other && Equals(other);
    public override int GetHashCode() => Criteria?.GetHashCode() ?? 0;
    public static bool operator ==(EditorLibraryFilter a, EditorLibraryFilter b) => a is null ? b is null : a.Equals(b);
    public static bool operator !=(EditorLibraryFilter a, EditorLibraryFilter b) => !(a == b);
}
