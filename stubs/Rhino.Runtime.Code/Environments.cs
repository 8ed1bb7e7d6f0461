// Stand-in for the host's code runtime (Rhino.Runtime.Code.Environments): package environments
// of a language, folders under the runtime's root folder. Packages are installed from a local
// folder named by the RHINOCODE_PACKAGE_SOURCE setting (no network).
namespace Rhino.Runtime.Code.Environments;

/// <summary>
/// A package requirement: an id (a package name, or an assembly path) and an optional version.
/// </summary>
public class PackageSpec
{
    internal PackageSpec(string id, string version)
    {
        Id = id;
        Version = string.IsNullOrWhiteSpace(version) ? null : version.Trim();
    }

    internal string Id { get; }
    internal string Version { get; }

    internal bool IsAssemblyPath => Id.EndsWith(".dll", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Parses "id", "id==version" or "id, version".
    /// </summary>
    internal static PackageSpec Parse(string text)
    {
        text = text?.Trim() ?? string.Empty;
        if (text.Length == 0)
            return null;
        var at = text.IndexOf("==", StringComparison.Ordinal);
        if (at > 0)
            return new PackageSpec(text[..at].Trim(), text[(at + 2)..]);
        var comma = text.IndexOf(',');
        if (comma > 0)
            return new PackageSpec(text[..comma].Trim(), text[(comma + 1)..]);
        return new PackageSpec(text, null);
    }

    public override string ToString() => Version is null ? Id : $"{Id}=={Version}";
}

/// <summary>
/// An installed package.
/// </summary>
public class PackageInfo
{
    internal PackageInfo(string id, string version)
    {
        Id = id;
        Version = version ?? string.Empty;
    }

    public string Id { get; }
    public string Version { get; }
}

/// <summary>
/// A package environment that is broken (its folder cannot be used).
/// </summary>
public class CorruptEnvironException : Exception
{
    public CorruptEnvironException(string message, Exception inner = null) : base(message, inner)
    {
    }
}

/// <summary>
/// Parses package specs from text a user typed.
/// </summary>
public static class PackageSpecifierByText
{
    /// <summary>
    /// One assembly path a line.
    /// </summary>
    public static IEnumerable<PackageSpec> QueryAssemblyPathSpecs(string text) =>
        (text ?? string.Empty).Split('\n', '\r')
                              .Select(l => l.Trim().Trim('"'))
                              .Where(l => l.Length > 0)
                              .Select(l => new PackageSpec(l, null))
                              .ToArray();

    /// <summary>
    /// Package specs separated by new lines or semicolons: "Name", "Name==1.0" or "Name, 1.0".
    /// </summary>
    public static IEnumerable<PackageSpec> QueryNuGetSpecs(string text) =>
        (text ?? string.Empty).Split('\n', '\r', ';')
                              .Select(PackageSpec.Parse)
                              .Where(s => s is not null)
                              .ToArray();
}

/// <summary>
/// One package environment.
/// </summary>
public interface IEnviron
{
    string Id { get; }
    string Location { get; }
    void AddPackages(IEnumerable<PackageSpec> specs, IProgress<ProgressReport> reporter);
}

/// <summary>
/// An environment that can list its installed packages.
/// </summary>
public interface IPackageEnviron : IEnviron
{
    IEnumerable<PackageInfo> QueryPackages();
}

/// <summary>
/// The package environments of a language.
/// </summary>
public interface IEnvirons
{
    string Id { get; }
    IEnumerable<PackageSpec> QueryPackageSpecs(string text);
    IEnumerable<IEnviron> QueryEnvirons();
    IEnviron OfIdentity(string id);
    void SetSearchPaths(string[] paths);
}

/// <summary>
/// The environments of a language, folders under its root folder: &lt;root&gt;/envs/&lt;id&gt;; the
/// search paths are kept in &lt;root&gt;/searchpaths.txt, one a line.
/// </summary>
public class FolderEnvirons : IEnvirons
{
    public const string DefaultId = "default";

    private const string SearchPathsFile = "searchpaths.txt";

    private readonly Func<string> _root;
    private string[] _searchPaths = Array.Empty<string>();

    internal FolderEnvirons(string id, Func<string> root)
    {
        Id = id;
        _root = root;
    }

    public string Id { get; }

    /// <summary>
    /// The language's environment folder (under the runtime's root folder, which may move).
    /// </summary>
    internal string Root => _root();

    /// <summary>
    /// The extra module search paths set by the user, kept in the language's folder; a language
    /// reads them at each run.
    /// </summary>
    internal IReadOnlyList<string> SearchPaths => _searchPaths;

    /// <summary>
    /// Makes the language's environment folder and reads back the search paths kept in it; the
    /// language calls this when it loads.
    /// </summary>
    internal void Load()
    {
        Directory.CreateDirectory(Root);
        var file = Path.Combine(Root, SearchPathsFile);
        if (File.Exists(file))
            _searchPaths = File.ReadAllLines(file).Where(p => !string.IsNullOrWhiteSpace(p)).ToArray();
    }

    /// <summary>
    /// Package specs separated by new lines, semicolons or commas: "name" or "name==1.0".
    /// </summary>
    public virtual IEnumerable<PackageSpec> QueryPackageSpecs(string text) => PackageSpecifierByText.QueryNuGetSpecs(text?.Replace(',', ';'));

    public IEnumerable<IEnviron> QueryEnvirons()
    {
        var envs = Path.Combine(Root, "envs");
        var ids = Directory.Exists(envs) ? Directory.GetDirectories(envs).Select(Path.GetFileName) : Enumerable.Empty<string>();
        return ids.Append(DefaultId).Distinct().OrderBy(i => i).Select(OfIdentity).ToArray();
    }

    public IEnviron OfIdentity(string id) => new FolderEnviron(string.IsNullOrEmpty(id) ? DefaultId : id, Path.Combine(Root, "envs", string.IsNullOrEmpty(id) ? DefaultId : id));

    public void SetSearchPaths(string[] paths)
    {
        _searchPaths = (paths ?? Array.Empty<string>()).Where(p => !string.IsNullOrWhiteSpace(p)).ToArray();
        Directory.CreateDirectory(Root);
        File.WriteAllLines(Path.Combine(Root, SearchPathsFile), _searchPaths);
    }
}

/// <summary>
/// The NuGet environments (C#): one shared environment of the user.
/// </summary>
public class NuGetEnvirons : FolderEnvirons
{
    private NuGetEnvirons() : base("nuget", () => Path.Combine(RhinoCode.Directory, "languages", "csharp"))
    {
    }

    public static NuGetEnvirons User { get; } = new();

    public override IEnumerable<PackageSpec> QueryPackageSpecs(string text) => PackageSpecifierByText.QueryNuGetSpecs(text);

    public IEnviron Shared => OfIdentity(DefaultId);
}

/// <summary>
/// An environment folder. Installed packages are copied into it; its manifest packages.txt lists
/// them, one "id==version" a line.
/// </summary>
internal sealed class FolderEnviron : IPackageEnviron
{
    /// <summary>
    /// The setting (an environment variable) naming the local folder packages are installed from.
    /// It holds one entry a package, a folder (whose contents are installed) or a file, named "id"
    /// or "id-version".
    /// </summary>
    public const string SourceVariable = "RHINOCODE_PACKAGE_SOURCE";

    private const string Manifest = "packages.txt";

    public FolderEnviron(string id, string location)
    {
        Id = id;
        Location = location;
    }

    public string Id { get; }
    public string Location { get; }

    public IEnumerable<PackageInfo> QueryPackages()
    {
        var manifest = Path.Combine(Location, Manifest);
        if (!File.Exists(manifest))
            return Array.Empty<PackageInfo>();
        return File.ReadAllLines(manifest)
                   .Select(PackageSpec.Parse)
                   .Where(s => s is not null)
                   .Select(s => new PackageInfo(s.Id, s.Version))
                   .ToArray();
    }

    /// <summary>
    /// True when a package of the spec's id (and version, when it asks for one) is installed.
    /// </summary>
    public bool Contains(PackageSpec spec) =>
        spec.IsAssemblyPath || QueryPackages().Any(p => string.Equals(p.Id, spec.Id, StringComparison.OrdinalIgnoreCase) && (spec.Version is null || p.Version == spec.Version));

    public void AddPackages(IEnumerable<PackageSpec> specs, IProgress<ProgressReport> reporter)
    {
        var list = specs.Where(s => !s.IsAssemblyPath).ToArray();
        if (list.Length == 0)
            return;
        if (File.Exists(Location))
            throw new CorruptEnvironException($"Environment \"{Id}\" is not a folder: {Location}");
        var source = Environment.GetEnvironmentVariable(SourceVariable);
        if (string.IsNullOrEmpty(source) || !Directory.Exists(source))
            throw new InvalidOperationException($"No package source folder: set {SourceVariable} to a folder of packages");
        try
        {
            Directory.CreateDirectory(Location);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            throw new CorruptEnvironException($"Environment \"{Id}\" cannot be created at {Location}", ex);
        }
        for (var i = 0; i < list.Length; i++)
        {
            var spec = list[i];
            reporter?.Report(new ProgressReport($"Installing {spec}", (float)i / list.Length));
            Install(source, spec);
        }
        reporter?.Report(new ProgressReport($"Installed {string.Join(", ", list.Select(s => s.ToString()))}", 1f));
    }

    private void Install(string source, PackageSpec spec)
    {
        var entries = Directory.EnumerateFileSystemEntries(source).ToArray();
        string Name(string entry) => File.Exists(entry) ? Path.GetFileNameWithoutExtension(entry) : Path.GetFileName(entry);
        var found = spec.Version is not null
            ? entries.FirstOrDefault(e => string.Equals(Name(e), $"{spec.Id}-{spec.Version}", StringComparison.OrdinalIgnoreCase))
            : entries.FirstOrDefault(e => string.Equals(Name(e), spec.Id, StringComparison.OrdinalIgnoreCase))
              ?? entries.Where(e => Name(e).StartsWith(spec.Id + "-", StringComparison.OrdinalIgnoreCase)).OrderByDescending(Name).FirstOrDefault();
        if (found is null)
            throw new InvalidOperationException($"Package \"{spec}\" is not in the package source {source}");
        var version = spec.Version ?? (Name(found).Length > spec.Id.Length ? Name(found)[(spec.Id.Length + 1)..] : string.Empty);
        if (File.Exists(found))
            File.Copy(found, Path.Combine(Location, spec.Id + Path.GetExtension(found)), true);
        else
            // A folder is an unpacked distribution (greet-1.0/greet/__init__.py): its contents go in.
            CopyFolder(found, Location);
        var lines = QueryPackages().Where(p => !string.Equals(p.Id, spec.Id, StringComparison.OrdinalIgnoreCase))
                                   .Select(p => new PackageSpec(p.Id, p.Version).ToString())
                                   .Append(new PackageSpec(spec.Id, version).ToString());
        File.WriteAllLines(Path.Combine(Location, Manifest), lines);
    }

    private static void CopyFolder(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (var file in Directory.GetFiles(from))
            File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
        foreach (var folder in Directory.GetDirectories(from))
            CopyFolder(folder, Path.Combine(to, Path.GetFileName(folder)));
    }
}
