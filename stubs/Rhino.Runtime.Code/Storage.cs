// Stand-in for the host's code runtime (Rhino.Runtime.Code.Storage): stored resources addressed
// by URIs, their states and change events, storage sites with their dialogs, and file filters.
// One local file-system site (Storage.Local); its dialogs are Eto's file dialogs.
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Storage.Local;

namespace Rhino.Runtime.Code.Storage;

/// <summary>
/// Storage status of a code or project, ordered: never stored (the default), changed since
/// stored, stored, stored in memory only, not savable.
/// </summary>
public enum StorageStatus
{
    Unsaved = 0,
    Dirty = 1,
    Stored = 2,
    Saved = Stored,
    StoredInMemory = 3,
    NotSavable = 4,
}

public enum StageStatus
{
    Unstaged,
    Staged,
}

public abstract class StorageData
{
    public abstract string GetCharacters();
}

public class StorageCharData : StorageData
{
    private readonly string _text;

    public StorageCharData(string text) => _text = text ?? string.Empty;

    public override string GetCharacters() => _text;
}

public sealed class StorageLoadResult
{
    public StorageLoadResult(StorageData data) => Data = data;

    public StorageData Data { get; }
}

/// <summary>
/// What produced a <see cref="StorageState"/>.
/// </summary>
public enum StorageEvent
{
    ON_LOAD,
    ON_SAVE,
    ON_EXTERNAL_CHANGE,
}

/// <summary>
/// One state of a storage's content, kept so a code can be reverted to it.
/// </summary>
public sealed class StorageState
{
    internal StorageState(Uri uri, StorageEvent e, StorageData data)
    {
        Uri = uri;
        Event = e;
        Data = data;
        TimeStamp = DateTime.UtcNow;
    }

    public Uri Uri { get; }
    public DateTime TimeStamp { get; }
    public StorageEvent Event { get; }
    internal StorageData Data { get; }
}

public enum StorageChangeKind
{
    Creation,
    Load,
    PropertyUpdate,
    ReadOnlyChange,
    Rename,
    Unset,
    Deactivate,
}

public class StorageChangedEventArgs : EventArgs
{
    public StorageChangedEventArgs(StorageChangeKind kind) => Kind = kind;

    public StorageChangeKind Kind { get; }
}

public class StorageRenamedEventArgs : StorageChangedEventArgs
{
    public StorageRenamedEventArgs(Uri uri) : base(StorageChangeKind.Rename) => Uri = uri;

    /// <summary>
    /// The new URI.
    /// </summary>
    public Uri Uri { get; }
}

public delegate void StorageChangedEventHandler(IStorage storage, StorageChangedEventArgs e);

/// <summary>
/// One stored resource. It raises <see cref="Changed"/> only while <see cref="Events"/> is true.
/// </summary>
public interface IStorage
{
    Uri Uri { get; }
    string Title { get; }
    bool IsReadOnly { get; }
    bool Events { get; set; }
    IEnumerable<StorageState> States { get; }
    event StorageChangedEventHandler Changed;
    DateTime GetLastWrite();
    StorageLoadResult Load();
    void Store(StorageData data);
}

/// <summary>
/// The staged copy of a code: a file under the runtime's stage folder.
/// </summary>
public class StageStorage : FileStorage
{
    public StageStorage(Uri uri) : base(uri.LocalPath)
    {
    }

    /// <summary>
    /// The stage of a code: &lt;root&gt;/stage/&lt;id&gt;/&lt;title&gt;.
    /// </summary>
    internal static StageStorage Of(Guid id, string title) =>
        new(new Uri(System.IO.Path.Combine(RhinoCode.Directory, "stage", id.ToString("N"), string.IsNullOrEmpty(title) ? "code" : title)));
}

public interface IStorageFilter
{
    string Title { get; }
}

public interface IStorageExtensionFilter : IStorageFilter
{
    IEnumerable<string> Extensions { get; }
}

/// <summary>
/// A file filter by extensions (without dots; "*" is any file).
/// </summary>
public class StorageExtensionFilter : IStorageExtensionFilter
{
    public StorageExtensionFilter(string title, params string[] extensions)
    {
        Title = title;
        Extensions = extensions;
    }

    public static StorageExtensionFilter Any { get; } = new("All Files (*.*)", "*");

    public string Title { get; }
    public IEnumerable<string> Extensions { get; }

    public static StorageExtensionFilter AnyLanguage() => AnyOfLanguage(RhinoCode.Languages, "All Scripts");

    public static StorageExtensionFilter AnyOfLanguage(ILanguage language) =>
        AnyOfLanguage(new[] { language }, $"{language?.Id?.Name} Scripts");

    public static StorageExtensionFilter AnyOfLanguage(IEnumerable<ILanguage> languages) => AnyOfLanguage(languages, "Scripts");

    private static StorageExtensionFilter AnyOfLanguage(IEnumerable<ILanguage> languages, string title)
    {
        var extensions = languages.Where(l => l is not null)
                                  .SelectMany(l => l.StorageFilters.OfType<IStorageExtensionFilter>())
                                  .SelectMany(f => f.Extensions)
                                  .Distinct(StringComparer.OrdinalIgnoreCase)
                                  .ToArray();
        return new StorageExtensionFilter($"{title} ({string.Join(";", extensions.Select(e => "*." + e))})", extensions);
    }

    public override string ToString() => Title;
}

public class StorageSiteTheme
{
    public static StorageSiteTheme Empty { get; } = new();

    public Appearance Appearance { get; set; }
}

public sealed class StorageSiteIdentity
{
    public StorageSiteIdentity(string name) => Name = name;

    public string Name { get; }

    public override string ToString() => Name;
}

/// <summary>
/// The dialogs of a storage site over a parent window; each returns null when cancelled.
/// </summary>
public interface IStorageSiteContext : IDisposable
{
    IStorage Load(IEnumerable<IStorageFilter> filters, string title);
    IEnumerable<IStorage> LoadMany(IEnumerable<IStorageFilter> filters, string title);
    IStorage Store(IEnumerable<IStorageFilter> filters, string title, string name);
    IStorage Store(IStorageFilter filter, string title, string name);
    Uri GetPath(string title);
}

/// <summary>
/// A storage back-end: dialogs, folders as libraries, and moving, deleting and checking resources.
/// </summary>
public interface IStorageSite
{
    StorageSiteIdentity Id { get; }
    IStorageSiteContext Open<TParent>(TParent parent, StorageSiteTheme theme);
    ILibrary QueryFast(Uri directory, LanguageSpec languageSpec);
    bool Move(Uri source, Uri target);
    bool Exists(Uri uri);
    void Delete(Uri uri);
}

/// <summary>
/// A folder-backed library whose items can be added, moved and removed.
/// </summary>
public interface IStorageSiteMutableLibrary : ILibrary
{
    bool IsReadOnly { get; }
    void Add(ICode code);
    bool Move(Uri source, Uri target);
    bool Remove(Uri uri);
}

/// <summary>
/// A library listed lazily: paths are expanded on demand (also from worker threads) and reduced
/// again.
/// </summary>
public interface IFastLibrary : ILibrary
{
    bool IsExpanded(ILibraryPath path);
    void Expand(ILibraryPath path, ILibraryFilter filter);
    void Reduce(ILibraryPath path);
}

/// <summary>
/// The storage sites of the runtime.
/// </summary>
public class StorageSiteRegistry : IEnumerable<IStorageSite>
{
    private readonly List<IStorageSite> _sites = new() { new LocalStorageSite() };

    public IStorageSite LocalSite<TParent>() => WhereCanOpen<TParent>().OfType<LocalStorageSite>().FirstOrDefault();

    public IEnumerable<IStorageSite> WhereCanOpen<TParent>() => _sites.OfType<LocalStorageSite>().Where(s => s.CanOpen<TParent>());

    public IEnumerable<IStorageSite> OfUri(Uri uri) => _sites.OfType<LocalStorageSite>().Where(s => s.Owns(uri));

    public bool Exists(Uri uri) => uri is not null && OfUri(uri).Any(s => s.Exists(uri));

    public bool Exists(ICode code) => code is not null && Exists(code.Uri);

    public IStorage CreateStorage(Uri uri) => OfUri(uri).OfType<LocalStorageSite>().Select(s => s.CreateStorage(uri)).FirstOrDefault();

    public bool TryCreateStorage(Uri uri, out IStorage storage)
    {
        storage = CreateStorage(uri);
        return storage is not null;
    }

    public IEnumerator<IStorageSite> GetEnumerator() => _sites.GetEnumerator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

public class StorageException : Exception
{
    public StorageException(string message) : base(message)
    {
    }

    public StorageException(string message, Exception inner) : base(message, inner)
    {
    }
}
