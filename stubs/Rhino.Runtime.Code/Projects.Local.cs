// Stand-in for the host's code runtime (Rhino.Runtime.Code.Projects): the one project server,
// which stores a project as a JSON file (.rhproj), builds it into a zip package in its build
// folder and publishes the package to a local folder named by RHINOCODE_PUBLISH_DIR.
using System.IO.Compression;
using System.Text.Json;
using System.Text.Json.Nodes;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Storage.Local;

namespace Rhino.Runtime.Code.Projects.Local;

/// <summary>
/// Creates and opens JSON project files.
/// </summary>
public sealed class LocalProjectServer : IProjectServer
{
    public const string Extension = "rhproj";

    /// <summary>
    /// The setting naming the folder projects are published to (an environment variable).
    /// </summary>
    public const string PublishVariable = "RHINOCODE_PUBLISH_DIR";

    public ProjectServerIdentity Id { get; } = new("Script Project");

    public IEnumerable<IStorageFilter> StorageFilters { get; } = new IStorageFilter[] { new StorageExtensionFilter($"Script Project (*.{Extension})", Extension) };

    internal bool Reads(Uri uri) => uri is not null && string.Equals(Path.GetExtension(uri.ToPath()), "." + Extension, StringComparison.OrdinalIgnoreCase);

    public IProject CreateProject() => new LocalProject(this);

    /// <summary>
    /// Opens the project stored in the storage; throws when it can not be read.
    /// </summary>
    public IProject CreateProject(IStorage storage)
    {
        var project = new LocalProject(this);
        project.Load(storage);
        return project;
    }

    /// <summary>
    /// Project codes run as they are: nothing is added to the context; true when the project
    /// holds the code.
    /// </summary>
    public bool TryPrepareContext(IProject project, Code code, RunContext context) => project is not null && code is not null && project.ContainsCode(code);

    /// <summary>
    /// Projects give their codes no default inputs.
    /// </summary>
    public IEnumerable<CodeParam> GetArguments(LanguageIdentity languageId) => Array.Empty<CodeParam>();

    internal static ProjectBuildTarget ZipTarget { get; } = new("Zip Package", new HostIdentity("host", new Version(1, 0)));

    internal static ProjectPublishTarget FolderTarget()
    {
        var folder = Environment.GetEnvironmentVariable(PublishVariable);
        return string.IsNullOrWhiteSpace(folder)
            ? new ProjectPublishTarget($"Local Folder ({PublishVariable} is not set)", null)
            : new ProjectPublishTarget($"Local Folder ({folder})", new Uri(Path.GetFullPath(folder)).ToDirectoryUri());
    }

    public override string ToString() => Id.Name;
}

/// <summary>
/// A project stored as one JSON file: id, identity (with publisher), settings, folders, codes,
/// shared libraries and resources. Its codes link to their script files.
/// </summary>
public sealed class LocalProject : IProject
{
    private readonly LocalProjectServer _server;
    private readonly List<ProjectPath> _paths = new();
    private readonly List<ProjectCode> _codes = new();
    private string _storedJson;
    private bool _events;
    private string _lastBuild;

    internal LocalProject(LocalProjectServer server)
    {
        _server = server;
        Id = Guid.NewGuid();
        _paths.Add(new ProjectPath(new Uri("scripts/", UriKind.Relative)));
    }

    public Guid Id { get; private set; }
    public ProjectIdentity Identity { get; private set; } = new();
    public ProjectSettings Settings { get; private set; } = new();
    public IProjectServer Server => _server;
    public IStorage Storage { get; private set; }
    public bool HasStorage => Storage is not null;
    public ProjectLibraries Libraries { get; private set; } = new();
    public ProjectResources Resources { get; private set; } = new();

    /// <summary>
    /// The folder of the project file; an unsaved project lives in its stage folder.
    /// </summary>
    public Uri Base => Storage?.Uri.GetParentUri() ?? new Uri(Path.Combine(RhinoCode.Directory, "stage", Id.ToString("N")) + Path.DirectorySeparatorChar);

    public LanguageSpec LanguageSpec => LanguageSpec.Any;

    public StorageStatus StoredStatus => Storage is null ? StorageStatus.Unsaved
        : ToJson() == _storedJson ? StorageStatus.Saved
        : StorageStatus.Dirty;

    public IEnumerable<ProjectBuildTarget> BuildTargets => new[] { LocalProjectServer.ZipTarget };

    public IEnumerable<ProjectPublishTarget> PublishTargets => new[] { LocalProjectServer.FolderTarget() };

    public event ProjectLibrariesSetHandler LibrariesSet;
    public event ProjectResourcesSetHandler ResourcesSet;
    public event ProjectStorageSetHandler StorageSet;
    public event LibraryChangedHandler Changed;

    public bool Events
    {
        get => _events;
        set => _events = value;
    }

    internal void OnEdited()
    {
        if (_events)
            Changed?.Invoke(this);
    }

    #region library
    public IEnumerable<ILibraryPath> GetPaths() => new[] { new ProjectPath(StorageExtensions.EmptyUri) }.Concat(_paths).ToArray();

    public IEnumerable<ICode> GetCodes() => _codes.ToArray();

    public ProjectShelf Traverse(ILibraryPath path)
    {
        var folder = path?.Uri ?? StorageExtensions.EmptyUri;
        var isRoot = folder.OriginalString.Length == 0;
        return new ProjectShelf(this, isRoot ? _paths : Array.Empty<ProjectPath>(), _codes.Where(c => c.Folder == folder));
    }

    ILibrary ILibrary.Traverse(ILibraryPath path) => Traverse(path);

    public ICode Add(ProjectPath path, StorageEntry entry)
    {
        if (entry is null)
            throw new ArgumentNullException(nameof(entry));
        var folder = FolderOf(path);
        if (_codes.Any(c => c.Id == entry.Id || (entry.Uri is not null && c.Uri == entry.Uri)))
            throw new LibraryCodeExistsException($"\"{entry.Title}\" is already in project \"{Identity.Name}\"");
        return AddCode(new ProjectCode(Guid.NewGuid(), entry.Title, entry.LanguageSpec, entry.Uri, entry.Text, folder));
    }

    public void Add(Code code)
    {
        if (code is null)
            throw new ArgumentNullException(nameof(code));
        if (ContainsCode(code))
            throw new LibraryCodeExistsException($"\"{code.Title}\" is already in project \"{Identity.Name}\"");
        var spec = code.LanguageSpec ?? LanguageSpec.Any;
        var path = _paths.FirstOrDefault(p => !p.LanguageSpec.IsAny && p.LanguageSpec.Matches(spec))
                   ?? _paths.FirstOrDefault(p => p.LanguageSpec.Matches(spec));
        AddCode(new ProjectCode(code.Id, code.Title, spec, code.Uri, code.Text, path?.Uri));
    }

    private ProjectCode AddCode(ProjectCode code)
    {
        code.Project = this;
        _codes.Add(code);
        OnEdited();
        return code;
    }

    private Uri FolderOf(ProjectPath path)
    {
        if (path is null || path.IsRoot)
            return StorageExtensions.EmptyUri;
        return _paths.Contains(path) ? path.Uri : throw new ArgumentException($"\"{path}\" is not a folder of project \"{Identity.Name}\"");
    }

    public void Remove(ProjectPath path)
    {
        if (path is null || path.IsRoot)
            throw new InvalidOperationException("The root of a project can not be removed");
        if (!_paths.Remove(path))
            throw new ArgumentException($"\"{path}\" is not a folder of project \"{Identity.Name}\"");
        _codes.RemoveAll(c => c.Folder == path.Uri);
        OnEdited();
    }

    public void Remove(Guid codeId)
    {
        if (_codes.RemoveAll(c => c.Id == codeId) == 0)
            throw new LibraryCodeMissingException($"Code {codeId} is not in project \"{Identity.Name}\"");
        OnEdited();
    }

    public ProjectCode Find(Guid codeId) => _codes.FirstOrDefault(c => c.Id == codeId);

    public ICode FindCode(Guid codeId) => Find(codeId);

    public bool ContainsCode(Code code) =>
        code is not null && _codes.Any(c => c.Id == code.Id || (code.Uri is not null && c.Uri == code.Uri));
    #endregion

    #region storage
    public void Store()
    {
        if (Storage is null)
            throw new StorageException($"Project \"{Identity.Name}\" is not stored yet");
        Write(Storage);
    }

    public void Store(IStorage storage)
    {
        if (storage is null)
            throw new ArgumentNullException(nameof(storage));
        var previous = Storage;
        Storage = storage;
        try
        {
            Write(storage);
        }
        catch
        {
            Storage = previous;
            throw;
        }
        if (!ReferenceEquals(previous, storage))
            StorageSet?.Invoke(this, new ProjectStorageSetEventArgs(previous));
    }

    private void Write(IStorage storage)
    {
        if (storage.IsReadOnly)
            throw new ProjectReadOnlyStorageException($"Project file \"{storage.Uri.ToPath()}\" is read-only");
        var json = ToJson();
        storage.Store(new StorageCharData(json));
        _storedJson = json;
        // Listeners see the stored status change.
        OnEdited();
    }

    public bool TryUnstore()
    {
        var previous = Storage;
        if (previous is null)
            return false;
        Storage = null;
        _storedJson = null;
        StorageSet?.Invoke(this, new ProjectStorageSetEventArgs(previous));
        return true;
    }

    public bool TryLoad(IStorage storage)
    {
        try
        {
            Load(storage);
            return true;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException or FormatException
                                      or StorageException or KeyNotFoundException or InvalidOperationException)
        {
            RhinoCode.Logger.Error($"Error loading project {storage?.Uri} | {e.Message}");
            return false;
        }
    }

    /// <summary>
    /// Reads the project from the storage, replacing everything it holds.
    /// </summary>
    internal void Load(IStorage storage)
    {
        if (storage is null)
            throw new ArgumentNullException(nameof(storage));
        if (!RhinoCode.StorageSites.Exists(storage.Uri))
            throw new StorageException($"Project file \"{storage.Uri.ToPath()}\" does not exist");
        var json = storage.Load().Data.GetCharacters();
        var node = JsonNode.Parse(json) as JsonObject ?? throw new FormatException($"\"{storage.Uri.ToPath()}\" is not a project file");
        var previousStorage = Storage;
        var previousLibraries = Libraries;
        var previousResources = Resources;

        Storage = storage;
        Read(new NodeReader(node));
        _storedJson = ToJson();

        if (!ReferenceEquals(previousStorage, storage))
            StorageSet?.Invoke(this, new ProjectStorageSetEventArgs(previousStorage));
        LibrariesSet?.Invoke(this, new ProjectLibrariesSetEventArgs(previousLibraries));
        ResourcesSet?.Invoke(this, new ProjectResourcesSetEventArgs(previousResources));
        OnEdited();
    }

    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    internal string ToJson()
    {
        var writer = new NodeWriter();
        Write(writer);
        return writer.Node.ToJsonString(JsonOptions);
    }

    private void Write(IWriter writer)
    {
        writer.WriteGuid("id", Id);

        var identity = new NodeWriter();
        identity.WriteString("name", Identity.Name);
        identity.WriteString("description", Identity.Description);
        identity.WriteString("copyright", Identity.Copyright);
        identity.WriteString("license", Identity.License);
        if (Identity.Url is not null && Identity.Url != StorageExtensions.EmptyUri)
            identity.WriteUri("url", Identity.Url);
        identity.WriteString("version", Identity.Version?.ToString() ?? ProjectVersion.Default.ToString());
        identity.Write("publisher", Identity.Publisher ?? PublisherIdentity.Empty);
        if (Identity.Image?.Light is Svg { IsEmpty: false } light)
            identity.WriteString("imageLight", light.SvgData);
        if (Identity.Image?.Dark is Svg { IsEmpty: false } dark)
            identity.WriteString("imageDark", dark.SvgData);
        writer.Write<JsonNode>("identity", identity.Node);

        var settings = new NodeWriter();
        if (Settings.BuildPath is not null)
            settings.WriteUri("buildPath", Settings.BuildPath);
        if (Settings.BuildTarget is not null)
            settings.WriteString("buildTarget", Settings.BuildTarget.Title);
        if (Settings.PublishTarget is not null)
            settings.WriteString("publishTarget", Settings.PublishTarget.Title);
        writer.Write<JsonNode>("settings", settings.Node);

        writer.Write<JsonNode>("paths", new JsonArray(_paths.Select(p =>
        {
            var path = new NodeWriter();
            path.WriteUri("uri", p.Uri);
            path.Write("language", p.LanguageSpec);
            return path.Node;
        }).ToArray()));
        writer.WriteArray("codes", _codes);
        writer.Write<JsonNode>("libraries", new JsonArray(Libraries.Select(l =>
        {
            var library = new NodeWriter();
            library.WriteString("name", l.Name);
            library.Write("language", l.LanguageSpec);
            library.WriteUri("uri", l.Base);
            return library.Node;
        }).ToArray()));
        writer.Write<JsonNode>("resources", new JsonArray(Resources.Select(r =>
        {
            var resource = new NodeWriter();
            resource.WriteGuid("id", r.Id);
            resource.WriteUri("uri", Base.GetRelativeUri(r.Uri) is { } relative && relative != StorageExtensions.EmptyUri ? relative : r.Uri);
            return resource.Node;
        }).ToArray()));
    }

    private void Read(IReader reader)
    {
        Id = reader.ReadGuid("id");

        var identity = new ProjectIdentity();
        if (reader.TryRead("identity", out JsonNode identityNode))
        {
            var r = new NodeReader(identityNode);
            if (r.TryReadString("name", out var name)) identity.Name = name;
            if (r.TryReadString("description", out var description)) identity.Description = description;
            if (r.TryReadString("copyright", out var copyright)) identity.Copyright = copyright;
            if (r.TryReadString("license", out var license)) identity.License = license;
            if (r.TryReadUri("url", out var url)) identity.Url = url;
            if (r.TryReadString("version", out var version)) identity.Version = ProjectVersion.Parse(version);
            if (r.TryRead("publisher", out PublisherIdentity publisher)) identity.Publisher = publisher;
            r.TryReadString("imageLight", out var light);
            r.TryReadString("imageDark", out var dark);
            if (light is not null || dark is not null)
                identity.Image = new ImageSet(new Svg(light), new Svg(dark ?? light));
        }
        Identity = identity;

        var settings = new ProjectSettings();
        if (reader.TryRead("settings", out JsonNode settingsNode))
        {
            var r = new NodeReader(settingsNode);
            if (r.TryReadUri("buildPath", out var buildPath)) settings.BuildPath = buildPath;
            if (r.TryReadString("buildTarget", out var buildTarget)) settings.BuildTarget = BuildTargets.FirstOrDefault(t => t.Title == buildTarget);
            if (r.TryReadString("publishTarget", out var publishTarget)) settings.PublishTarget = PublishTargets.FirstOrDefault(t => t.Title == publishTarget);
        }
        Settings = settings;

        _paths.Clear();
        if (reader.TryRead("paths", out JsonArray paths))
        {
            foreach (var p in paths.Select(n => new NodeReader(n)))
            {
                if (p.TryReadUri("uri", out var uri))
                    _paths.Add(new ProjectPath(uri, p.TryRead("language", out LanguageSpec spec) ? spec : LanguageSpec.Any));
            }
        }

        _codes.Clear();
        if (reader.TryReadArray("codes", out ProjectCode[] codes))
        {
            foreach (var code in codes.Where(c => c is not null))
            {
                code.Resolve(Base);
                AddCode(code);
            }
        }

        var libraries = new ProjectLibraries();
        if (reader.TryRead("libraries", out JsonArray libraryNodes))
        {
            foreach (var l in libraryNodes.Select(n => new NodeReader(n)))
            {
                if (l.TryReadUri("uri", out var uri) && l.TryRead("language", out LanguageSpec spec))
                    libraries.Add(CreateLibrary(spec, uri, l.TryReadString("name", out var name) ? name : uri.GetEndpointTitle()));
            }
        }
        Libraries = libraries;

        var resources = new ProjectResources();
        if (reader.TryRead("resources", out JsonArray resourceNodes))
        {
            foreach (var r in resourceNodes.Select(n => new NodeReader(n)))
            {
                if (r.TryReadGuid("id", out var id) && r.TryReadUri("uri", out var uri))
                    resources.Add(new ProjectResource(id, uri.IsAbsoluteUri ? uri : new Uri(Base, uri)));
            }
        }
        Resources = resources;
    }

    /// <summary>
    /// A shared library again: through its language's CreateLibrary(Uri) when the language is
    /// loaded and has one, else as a plain folder library.
    /// </summary>
    private static ILanguageLibrary CreateLibrary(LanguageSpec spec, Uri uri, string name)
    {
        var create = typeof(ILanguage).GetMethod("CreateLibrary", new[] { typeof(Uri) });
        if (create is not null && RhinoCode.Languages.QueryLatest(spec) is { } language && create.Invoke(language, new object[] { uri }) is ILanguageLibrary library)
            return library;
        var site = RhinoCode.StorageSites.OfType<LocalStorageSite>().First();
        return new FolderLanguageLibrary(site, uri, spec, name);
    }

    internal sealed class FolderLanguageLibrary : FolderLibrary, ILanguageLibrary
    {
        public FolderLanguageLibrary(LocalStorageSite site, Uri directory, LanguageSpec spec, string name) : base(site, directory, spec) => Name = name;

        public string Name { get; }

        public override string ToString() => Name;
    }
    #endregion

    #region build and publish
    /// <summary>
    /// The build folder: Settings.BuildPath (relative to the project's folder), else
    /// build/&lt;name&gt; beside the project file.
    /// </summary>
    private string BuildFolder()
    {
        var path = Settings.BuildPath ?? new Uri(Path.Combine(ProjectSettings.DefaultBuildPath.ToString(), Identity.Name).Replace('\\', '/'), UriKind.Relative);
        return path.IsAbsoluteUri ? path.LocalPath : Path.GetFullPath(Path.Combine(Base.LocalPath, path.ToPath()));
    }

    private string PackageName => string.Concat((Identity.Name ?? "project").Select(c => Path.GetInvalidFileNameChars().Contains(c) || c == ' ' ? '_' : c));

    /// <summary>
    /// Writes &lt;name&gt;-&lt;version&gt;.zip into the build folder: a manifest, the project file and
    /// every code, shared resource and shared library file.
    /// </summary>
    public void Build(object host, ProjectBuildTarget target, IProgress<ProgressReport> progress)
    {
        if (Storage is null)
            throw new ProjectBuildException($"Save project \"{Identity.Name}\" before building it");
        target ??= Settings.BuildTarget ?? LocalProjectServer.ZipTarget;
        var version = (Identity.Version ?? ProjectVersion.Default).BuildVersion;
        string archive;
        try
        {
            var folder = BuildFolder();
            Directory.CreateDirectory(folder);
            archive = Path.Combine(folder, $"{PackageName}-{version}.zip");
            var files = new List<(string Entry, string Source, string Text)>
            {
                ("project.json", null, ToJson()),
                ("manifest.json", null, Manifest(host, target, version)),
            };
            foreach (var code in _codes)
            {
                var entry = "codes/" + (code.Folder.OriginalString.Length > 0 ? code.Folder.ToPath().TrimEnd('/') + "/" : string.Empty);
                if (code.Uri is { IsAbsoluteUri: true, IsFile: true } uri)
                {
                    if (!File.Exists(uri.LocalPath))
                        throw new ProjectBuildException($"Script \"{code.Title}\" is missing: {uri.LocalPath}");
                    files.Add((entry + Path.GetFileName(uri.LocalPath), uri.LocalPath, null));
                }
                else
                    files.Add((entry + code.Title, null, code.Text ?? string.Empty));
            }
            foreach (var resource in Resources)
            {
                if (resource.Uri is not { IsAbsoluteUri: true, IsFile: true } || !File.Exists(resource.Uri.LocalPath))
                    throw new ProjectBuildException($"Shared file \"{resource.Title}\" is missing: {resource.Uri}");
                files.Add(("shared/" + resource.Title, resource.Uri.LocalPath, null));
            }
            foreach (var library in Libraries)
            {
                if (library.Base is { IsAbsoluteUri: true, IsFile: true } b && Directory.Exists(b.LocalPath))
                {
                    foreach (var file in Directory.EnumerateFiles(b.LocalPath, "*", SearchOption.AllDirectories))
                        files.Add(($"libs/{library.Name}/{Path.GetRelativePath(b.LocalPath, file).Replace('\\', '/')}", file, null));
                }
            }

            if (File.Exists(archive))
                File.Delete(archive);
            using (var zip = ZipFile.Open(archive, ZipArchiveMode.Create))
            {
                for (var i = 0; i < files.Count; i++)
                {
                    var (entry, source, text) = files[i];
                    progress?.Report(new ProgressReport($"Packing {entry}", (float)i / files.Count));
                    if (source is not null)
                        zip.CreateEntryFromFile(source, entry);
                    else
                    {
                        using var writer = new StreamWriter(zip.CreateEntry(entry).Open());
                        writer.Write(text);
                    }
                }
            }
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or ArgumentException)
        {
            throw new ProjectBuildException($"Error building project \"{Identity.Name}\": {e.Message}", e);
        }
        _lastBuild = archive;
        progress?.Report(new ProgressReport($"Built {archive}", 1f, true));
    }

    private string Manifest(object host, ProjectBuildTarget target, ProjectVersion version)
    {
        var manifest = new JsonObject
        {
            ["id"] = Id,
            ["name"] = Identity.Name,
            ["version"] = version.ToString(),
            ["target"] = target.Title,
            ["host"] = target.Host?.ToString(),
            ["builtBy"] = host?.ToString(),
            ["built"] = DateTime.UtcNow,
        };
        return manifest.ToJsonString(JsonOptions);
    }

    /// <summary>
    /// Copies the last built package into the publish folder.
    /// </summary>
    public void Publish(object host, ProjectPublishTarget target, IProgress<ProgressReport> progress)
    {
        target ??= Settings.PublishTarget ?? LocalProjectServer.FolderTarget();
        if (target.Location is null)
            throw new ProjectPublishException($"Set {LocalProjectServer.PublishVariable} to the folder projects are published to");
        var archive = _lastBuild;
        if (archive is null || !File.Exists(archive))
        {
            var folder = BuildFolder();
            archive = Directory.Exists(folder)
                ? Directory.EnumerateFiles(folder, PackageName + "-*.zip").OrderByDescending(File.GetLastWriteTimeUtc).FirstOrDefault()
                : null;
        }
        if (archive is null)
            throw new ProjectPublishException($"Build project \"{Identity.Name}\" before publishing it");
        try
        {
            progress?.Report(new ProgressReport($"Publishing {Path.GetFileName(archive)}", 0f));
            Directory.CreateDirectory(target.Location.LocalPath);
            var published = Path.Combine(target.Location.LocalPath, Path.GetFileName(archive));
            File.Copy(archive, published, true);
            progress?.Report(new ProgressReport($"Published {published}", 1f, true));
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            throw new ProjectPublishException($"Error publishing project \"{Identity.Name}\": {e.Message}", e);
        }
    }
    #endregion

    public override string ToString() => Identity.Name;
}
