// Stand-in for the host's code runtime (Rhino.Runtime.Code.Storage.Local): a local folder as a
// lazily listed, editable library: its paths are the sub-folders, its codes the files.
using Rhino.Runtime.Code.Languages;

namespace Rhino.Runtime.Code.Storage.Local;

/// <summary>
/// A folder of the local file system as a library. Paths are relative to <see cref="Base"/> (the
/// root is the empty URI); a path is listed when it is expanded (or traversed) and forgotten when
/// reduced. Add, Move and Remove change the disk. While <see cref="Events"/> is true a watcher
/// re-lists the expanded paths and raises <see cref="Changed"/>.
/// </summary>
public class FolderLibrary : IStorageSiteMutableLibrary, IFastLibrary
{
    private sealed class Listing
    {
        public LibraryPath[] Paths = Array.Empty<LibraryPath>();
        public ICode[] Codes = Array.Empty<ICode>();
        public ILibraryFilter Filter;
    }

    private readonly object _lock = new();
    private readonly Dictionary<Uri, Listing> _listings = new();
    private readonly LocalStorageSite _site;
    private FileSystemWatcher _watcher;
    private Timer _debounce;
    private bool _events;

    public FolderLibrary(LocalStorageSite site, Uri directory, LanguageSpec languageSpec)
    {
        _site = site;
        Base = directory.ToDirectoryUri();
        LanguageSpec = languageSpec ?? LanguageSpec.Any;
    }

    public Uri Base { get; }
    public LanguageSpec LanguageSpec { get; }
    public string Directory => Base.LocalPath;

    public bool IsReadOnly
    {
        get
        {
            var info = new DirectoryInfo(Directory);
            return !info.Exists || info.Attributes.HasFlag(FileAttributes.ReadOnly);
        }
    }

    public event LibraryChangedHandler Changed;

    public bool Events
    {
        get => _events;
        set
        {
            lock (_lock)
            {
                if (_events == value)
                    return;
                _events = value;
                if (value && System.IO.Directory.Exists(Directory))
                {
                    _debounce = new Timer(_ => OnDiskChanged(), null, Timeout.Infinite, Timeout.Infinite);
                    _watcher = new FileSystemWatcher(Directory) { IncludeSubdirectories = true };
                    FileSystemEventHandler schedule = (_, _) => _debounce?.Change(150, Timeout.Infinite);
                    _watcher.Changed += schedule;
                    _watcher.Created += schedule;
                    _watcher.Deleted += schedule;
                    _watcher.Renamed += (s, e) => schedule(s, e);
                    _watcher.EnableRaisingEvents = true;
                }
                else if (!value)
                {
                    _watcher?.Dispose();
                    _watcher = null;
                    _debounce?.Dispose();
                    _debounce = null;
                }
            }
        }
    }

    /// <summary>
    /// The root path, then every listed path.
    /// </summary>
    public IEnumerable<ILibraryPath> GetPaths()
    {
        lock (_lock)
            return new[] { LibraryPath.Root }.Concat(_listings.Values.SelectMany(l => l.Paths)).Distinct().ToArray();
    }

    /// <summary>
    /// The codes of every listed path.
    /// </summary>
    public IEnumerable<ICode> GetCodes()
    {
        lock (_lock)
            return _listings.Values.SelectMany(l => l.Codes).ToArray();
    }

    /// <summary>
    /// The sub-folders and files of one path (listed now when it is not expanded yet).
    /// </summary>
    public ILibrary Traverse(ILibraryPath path)
    {
        var key = Key(path);
        Listing listing;
        lock (_lock)
        {
            if (!_listings.TryGetValue(key, out listing))
                listing = _listings[key] = List(key, LibraryFilter.Any);
        }
        return new Shelf(this, listing.Paths, listing.Codes);
    }

    public bool IsExpanded(ILibraryPath path)
    {
        lock (_lock)
            return _listings.ContainsKey(Key(path));
    }

    public void Expand(ILibraryPath path, ILibraryFilter filter)
    {
        var key = Key(path);
        var listing = List(key, filter ?? LibraryFilter.Any);
        lock (_lock)
            _listings[key] = listing;
    }

    public void Reduce(ILibraryPath path)
    {
        var key = Key(path);
        lock (_lock)
        {
            foreach (var uri in _listings.Keys.Where(k => k == key || IsUnder(k, key)).ToArray())
                _listings.Remove(uri);
        }
    }

    /// <summary>
    /// Writes a new script at the code's URI (absolute, or relative to the base); fails when the
    /// file exists.
    /// </summary>
    public void Add(ICode code)
    {
        var uri = Absolute(code.Uri ?? new Uri(code.Title ?? Code.DefaultTitle, UriKind.Relative));
        var path = uri.LocalPath;
        if (File.Exists(path))
            throw new StorageException($"\"{path}\" already exists");
        new FileStorage(path).Store(new StorageCharData(code.Text));
        Refresh();
    }

    public bool Move(Uri source, Uri target)
    {
        if (source is null || target is null)
            return false;
        var ok = _site.Move(Absolute(source), Absolute(target));
        if (ok)
            Refresh();
        return ok;
    }

    public bool Remove(Uri uri)
    {
        if (uri is null)
            return false;
        try
        {
            _site.Delete(Absolute(uri));
            Refresh();
            return true;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or StorageException)
        {
            RhinoCode.Logger.Error($"Error removing {uri} | {e.Message}");
            return false;
        }
    }

    private Uri Absolute(Uri uri) => uri.IsAbsoluteUri ? uri : new Uri(Base, uri);

    private Uri Key(ILibraryPath path) => path?.Uri is not { } uri ? StorageExtensions.EmptyUri
        : uri.IsAbsoluteUri ? Base.GetRelativeUri(uri) ?? uri
        : uri;

    private static bool IsUnder(Uri uri, Uri folder) =>
        folder.OriginalString.Length == 0 || uri.OriginalString.StartsWith(folder.ToDirectoryUri().OriginalString, StringComparison.Ordinal);

    /// <summary>
    /// Lists one folder: sub-folders (those holding a match when filtered) and the files whose
    /// paths, relative to the base, pass the filter. Names starting with a dot are left out.
    /// </summary>
    private Listing List(Uri key, ILibraryFilter filter)
    {
        var folder = Absolute(key).LocalPath;
        var match = filter as LibraryFilter ?? LibraryFilter.Any;
        var listing = new Listing { Filter = filter };
        if (!System.IO.Directory.Exists(folder))
            return listing;
        listing.Paths = System.IO.Directory.EnumerateDirectories(folder)
            .Where(d => !System.IO.Path.GetFileName(d).StartsWith('.'))
            .Where(d => match.IsAny || HasMatch(d, match, Directory))
            .OrderBy(d => d, StringComparer.OrdinalIgnoreCase)
            .Select(d => new LibraryPath(Base.MakeRelativeUri(new Uri(d + "/"))))
            .ToArray();
        listing.Codes = System.IO.Directory.EnumerateFiles(folder)
            .Where(f => !System.IO.Path.GetFileName(f).StartsWith('.'))
            .Where(f => match.Matches(Relative(f, Directory)))
            .OrderBy(f => f, StringComparer.OrdinalIgnoreCase)
            .Select(f => (ICode)new StorageEntry(new FileStorage(f)))
            .ToArray();
        return listing;
    }

    private static string Relative(string path, string root) => System.IO.Path.GetRelativePath(root, path).Replace('\\', '/');

    private static bool HasMatch(string folder, LibraryFilter match, string root)
    {
        try
        {
            return System.IO.Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories)
                .Any(f => match.Matches(Relative(f, root)));
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            return false;
        }
    }

    /// <summary>
    /// Lists the expanded paths again (with their filters) and tells the listeners.
    /// </summary>
    private void Refresh()
    {
        KeyValuePair<Uri, Listing>[] expanded;
        lock (_lock)
            expanded = _listings.ToArray();
        var fresh = expanded.Select(e => (e.Key, Listing: List(e.Key, e.Value.Filter))).ToArray();
        lock (_lock)
        {
            foreach (var (key, listing) in fresh)
            {
                if (_listings.ContainsKey(key))
                    _listings[key] = listing;
            }
        }
        if (_events)
            UIThread.Post(() => { if (_events) Changed?.Invoke(this); });
    }

    private void OnDiskChanged()
    {
        try
        {
            Refresh();
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            RhinoCode.Logger.Error($"Error listing {Base} | {e.Message}");
        }
    }

    public override string ToString() => Directory;

    /// <summary>
    /// One listed folder as a library.
    /// </summary>
    private sealed class Shelf : ILibrary
    {
        private readonly FolderLibrary _library;
        private readonly ILibraryPath[] _paths;
        private readonly ICode[] _codes;

        public Shelf(FolderLibrary library, ILibraryPath[] paths, ICode[] codes)
        {
            _library = library;
            _paths = paths;
            _codes = codes;
        }

        public Uri Base => _library.Base;
        public LanguageSpec LanguageSpec => _library.LanguageSpec;
        public IEnumerable<ILibraryPath> GetPaths() => _paths;
        public IEnumerable<ICode> GetCodes() => _codes;
        public ILibrary Traverse(ILibraryPath path) => _library.Traverse(path);
    }
}
