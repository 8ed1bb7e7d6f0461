// Stand-in for the host's code runtime (Rhino.Runtime.Code.Storage.StorageExtensions): URI and
// path helpers. Folder URIs end with a slash; bad input gives null rather than an exception.
namespace Rhino.Runtime.Code.Storage;

public static class StorageExtensions
{
    /// <summary>
    /// The empty relative URI: "no uri", and the relative URI of a library's root.
    /// </summary>
    public static Uri EmptyUri { get; } = new(string.Empty, UriKind.Relative);

    /// <summary>
    /// The storage of a URI on the site that owns it; throws when no site does.
    /// </summary>
    public static IStorage GetStorage(this Uri uri) =>
        RhinoCode.StorageSites.CreateStorage(uri) ?? throw new StorageException($"No storage for \"{uri}\"");

    /// <summary>
    /// The local path of a file URI, or the unescaped text of any other URI.
    /// </summary>
    public static string ToPath(this Uri uri) =>
        uri is null ? null
        : uri.IsAbsoluteUri && uri.IsFile ? uri.LocalPath
        : uri.IsAbsoluteUri ? uri.AbsoluteUri
        : Uri.UnescapeDataString(uri.OriginalString);

    /// <summary>
    /// The last segment of the URI: a file or folder name.
    /// </summary>
    public static string GetEndpointTitle(this Uri uri)
    {
        var path = uri.ToPath()?.TrimEnd('/', '\\') ?? string.Empty;
        return Path.GetFileName(path);
    }

    /// <summary>
    /// The folder that contains the URI (a folder URI), or null at the top.
    /// </summary>
    public static Uri GetParentUri(this Uri uri)
    {
        if (uri is null || !uri.IsAbsoluteUri)
            return null;
        var parent = uri.AbsolutePath.EndsWith('/') ? new Uri(uri, "..") : new Uri(uri, ".");
        return parent == uri ? null : parent;
    }

    /// <summary>
    /// The URI relative to this base folder: <see cref="EmptyUri"/> for the folder itself, null
    /// when the URI is not under it.
    /// </summary>
    public static Uri GetRelativeUri(this Uri baseUri, Uri uri)
    {
        if (baseUri is null || uri is null || !baseUri.IsAbsoluteUri)
            return null;
        if (!uri.IsAbsoluteUri)
            return uri;
        var folder = baseUri.ToDirectoryUri();
        if (folder == uri || folder == uri.ToDirectoryUri())
            return EmptyUri;
        if (!folder.IsBaseOf(uri))
            return null;
        var relative = folder.MakeRelativeUri(uri);
        return relative.OriginalString.Length == 0 ? EmptyUri : relative;
    }

    public static bool IsDirectoryUri(this Uri uri)
    {
        if (uri is null)
            return false;
        var text = uri.IsAbsoluteUri ? uri.AbsolutePath : uri.OriginalString;
        return text.EndsWith('/') || text.EndsWith('\\') || (uri.IsAbsoluteUri && uri.IsFile && Directory.Exists(uri.LocalPath));
    }

    /// <summary>
    /// The folder form of the URI (with a trailing slash).
    /// </summary>
    public static Uri ToDirectoryUri(this Uri uri)
    {
        if (uri is null)
            return null;
        if (uri.IsAbsoluteUri)
            return uri.AbsolutePath.EndsWith('/') ? uri : new UriBuilder(uri) { Path = uri.AbsolutePath + "/" }.Uri;
        var text = uri.OriginalString;
        return text.Length == 0 || text.EndsWith('/') ? uri : new Uri(text + "/", UriKind.Relative);
    }

    public static bool TryEquals(this Uri uri, Uri other) => uri is null ? other is null : other is not null && uri.Equals(other);

    /// <summary>
    /// A local path or URI text as an absolute URI; null when it is not one.
    /// </summary>
    public static Uri ToUri(this string path) => path.ToUri(UriKind.Absolute);

    /// <summary>
    /// A local path or URI text as a URI of the given kind; null when it is not one. Rooted local
    /// paths become file URIs.
    /// </summary>
    public static Uri ToUri(this string path, UriKind kind)
    {
        if (string.IsNullOrWhiteSpace(path))
            return null;
        if (kind != UriKind.Relative && Path.IsPathRooted(path) && Uri.TryCreate(Path.GetFullPath(path), UriKind.Absolute, out var file))
            return file;
        if (Uri.TryCreate(path, kind, out var uri))
            return uri;
        return kind != UriKind.Absolute && Uri.TryCreate(path.Replace('\\', '/'), UriKind.Relative, out uri) ? uri : null;
    }

    /// <summary>
    /// The path with a trailing separator (a folder).
    /// </summary>
    public static string ToDirectoryPath(this string path)
    {
        if (path is null)
            return null;
        path = path.Replace('\\', '/');
        return path.EndsWith('/') ? path : path + "/";
    }

    /// <summary>
    /// User-typed relative path text in "folder/name" form: forward slashes, no leading or doubled
    /// separators, no "." segments.
    /// </summary>
    public static string ToRelativePath(this string path)
    {
        if (path is null)
            return null;
        var segments = path.Trim().Replace('\\', '/').Split('/', StringSplitOptions.RemoveEmptyEntries)
                           .Select(s => s.Trim())
                           .Where(s => s.Length > 0 && s != ".");
        return string.Join("/", segments);
    }

    /// <summary>
    /// Whether the resource answers within the timeout: a local file or folder exists, a web
    /// address responds.
    /// </summary>
    public static bool IsReachable(this Uri uri, TimeSpan timeout)
    {
        if (uri is null || !uri.IsAbsoluteUri)
            return false;
        if (uri.IsFile)
            return File.Exists(uri.LocalPath) || Directory.Exists(uri.LocalPath);
        try
        {
            using var client = new System.Net.Http.HttpClient { Timeout = timeout };
            using var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Head, uri);
            return client.Send(request).IsSuccessStatusCode;
        }
        catch (Exception e) when (e is System.Net.Http.HttpRequestException or TaskCanceledException or InvalidOperationException or NotSupportedException)
        {
            return false;
        }
    }
}
