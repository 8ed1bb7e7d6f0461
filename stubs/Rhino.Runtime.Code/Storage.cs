// Stand-in for the host's code runtime (Rhino.Runtime.Code.Storage): stored resources addressed
// by URIs, storage sites with their dialogs, and URI helpers. One local file-system site; its
// dialogs are Eto's file dialogs.
using Eto.Forms;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Storage.Local;

namespace Rhino.Runtime.Code.Storage;

/// <summary>
/// Storage status of a code, ordered: never stored, unsaved, changed since saved, saved.
/// </summary>
public enum StorageStatus
{
    Unset = 0,
    Unsaved = 1,
    Dirty = 2,
    Saved = 3,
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
/// One stored resource.
/// </summary>
public interface IStorage
{
    Uri Uri { get; }
    string Title { get; }
    bool IsReadOnly { get; }
    DateTime GetLastWrite();
    StorageLoadResult Load();
    void Store(StorageData data);
}

/// <summary>
/// The staged copy of a code, a file under the runtime's stage folder.
/// </summary>
public class StageStorage : FileStorage
{
    public StageStorage(Uri uri) : base(uri.LocalPath)
    {
    }
}

public interface IStorageFilter
{
    string Title { get; }
}

public interface IStorageExtensionFilter : IStorageFilter
{
    IEnumerable<string> Extensions { get; }
}

public class StorageExtensionFilter : IStorageExtensionFilter
{
    public StorageExtensionFilter(string title, params string[] extensions)
    {
        Title = title;
        Extensions = extensions;
    }

    public string Title { get; }
    public IEnumerable<string> Extensions { get; }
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
}

/// <summary>
/// The dialogs of a storage site over a parent window.
/// </summary>
public interface IStorageSiteContext : IDisposable
{
    IStorage Store(IStorageFilter filter, string title, string name);
}

/// <summary>
/// A storage back-end that can show dialogs.
/// </summary>
public interface IStorageSite
{
    StorageSiteIdentity Id { get; }
    IStorageSiteContext Open<TParent>(TParent parent, StorageSiteTheme theme);
}

/// <summary>
/// The storage sites of the runtime.
/// </summary>
public class StorageSiteRegistry : IEnumerable<IStorageSite>
{
    private readonly List<IStorageSite> _sites = new() { new LocalStorageSite() };

    public IStorageSite LocalSite<TParent>() => _sites.OfType<LocalStorageSite>().FirstOrDefault();

    public IEnumerable<IStorageSite> WhereCanOpen<TParent>() => typeof(Control).IsAssignableFrom(typeof(TParent)) ? _sites : Enumerable.Empty<IStorageSite>();

    public IEnumerator<IStorageSite> GetEnumerator() => _sites.GetEnumerator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

public static class StorageExtensions
{
    public static Uri EmptyUri { get; } = new("empty:", UriKind.Absolute);

    public static IStorage GetStorage(this Uri uri)
    {
        if (uri is null || !uri.IsFile)
            throw new StorageException($"No storage for \"{uri}\"");
        return new FileStorage(uri.LocalPath);
    }

    public static string ToPath(this Uri uri) => uri is null ? null : uri.IsAbsoluteUri ? uri.LocalPath : Uri.UnescapeDataString(uri.OriginalString);

    /// <summary>
    /// The last segment of the URI: a file or folder name.
    /// </summary>
    public static string GetEndpointTitle(this Uri uri)
    {
        var path = uri.ToPath()?.TrimEnd('/', '\\') ?? string.Empty;
        return Path.GetFileName(path);
    }
}

public class StorageException : Exception
{
    public StorageException(string message) : base(message)
    {
    }
}
