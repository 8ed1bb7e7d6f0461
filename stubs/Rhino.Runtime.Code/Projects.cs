// Stand-in for the host's code runtime (Rhino.Runtime.Code.Projects): code projects, their
// identity, codes, folders, shared libraries and resources, build and publish targets, and the
// registry of project servers.
using System.Reflection;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects.Local;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Projects;

public delegate void ProjectLibrariesSetHandler(IProject project, ProjectLibrariesSetEventArgs e);

public delegate void ProjectResourcesSetHandler(IProject project, ProjectResourcesSetEventArgs e);

public delegate void ProjectStorageSetHandler(IProject project, ProjectStorageSetEventArgs e);

/// <summary>
/// A code project: a library of codes (in folders) with shared libraries and resources, stored
/// in one storage and built and published by its server.
/// </summary>
public interface IProject : ILibrary
{
    Guid Id { get; }
    ProjectIdentity Identity { get; }
    ProjectSettings Settings { get; }
    IProjectServer Server { get; }
    IStorage Storage { get; }
    bool HasStorage { get; }
    StorageStatus StoredStatus { get; }
    ProjectLibraries Libraries { get; }
    ProjectResources Resources { get; }
    IEnumerable<ProjectBuildTarget> BuildTargets { get; }
    IEnumerable<ProjectPublishTarget> PublishTargets { get; }

    event ProjectLibrariesSetHandler LibrariesSet;
    event ProjectResourcesSetHandler ResourcesSet;
    event ProjectStorageSetHandler StorageSet;

    /// <summary>
    /// The folders and codes of one path of the project.
    /// </summary>
    new ProjectShelf Traverse(ILibraryPath path);

    ICode Add(ProjectPath path, StorageEntry entry);
    void Add(Code code);
    void Remove(ProjectPath path);
    void Remove(Guid codeId);
    ProjectCode Find(Guid codeId);
    ICode FindCode(Guid codeId);
    bool ContainsCode(Code code);

    void Store();
    void Store(IStorage storage);
    bool TryUnstore();
    bool TryLoad(IStorage storage);

    void Build(object host, ProjectBuildTarget target, IProgress<ProgressReport> progress);
    void Publish(object host, ProjectPublishTarget target, IProgress<ProgressReport> progress);
}

/// <summary>
/// The folders and codes directly under one path of a project.
/// </summary>
public sealed class ProjectShelf : ILibrary
{
    private readonly ProjectPath[] _paths;
    private readonly ProjectCode[] _codes;

    internal ProjectShelf(IProject project, IEnumerable<ProjectPath> paths, IEnumerable<ProjectCode> codes)
    {
        Base = project.Base;
        _paths = paths.ToArray();
        _codes = codes.ToArray();
    }

    public Uri Base { get; }
    public LanguageSpec LanguageSpec => LanguageSpec.Any;

    public IEnumerable<ProjectPath> GetPaths() => _paths;
    public IEnumerable<ProjectCode> GetCodes() => _codes;

    IEnumerable<ILibraryPath> ILibrary.GetPaths() => _paths;
    IEnumerable<ICode> ILibrary.GetCodes() => _codes;
}

/// <summary>
/// Package metadata of a project.
/// </summary>
public class ProjectIdentity
{
    public string Name { get; set; } = "Untitled Project";
    public string Description { get; set; } = string.Empty;
    public string Copyright { get; set; } = string.Empty;
    public string License { get; set; } = string.Empty;
    public Uri Url { get; set; }
    public ProjectVersion Version { get; set; } = ProjectVersion.Default;
    public PublisherIdentity Publisher { get; set; } = PublisherIdentity.Empty;
    public ImageSet Image { get; set; } = ImageSet.Empty;
}

/// <summary>
/// A project type: creates and opens projects, names their file filters and prepares the run
/// contexts of their codes.
/// </summary>
public interface IProjectServer
{
    ProjectServerIdentity Id { get; }
    IEnumerable<IStorageFilter> StorageFilters { get; }
    IProject CreateProject();
    IProject CreateProject(IStorage storage);
    bool TryPrepareContext(IProject project, Code code, RunContext context);
    IEnumerable<CodeParam> GetArguments(LanguageIdentity languageId);
}

public sealed class ProjectServerIdentity
{
    public ProjectServerIdentity(string name) => Name = name;

    public string Name { get; }

    public override string ToString() => Name;
}

/// <summary>
/// The project servers of the runtime.
/// </summary>
public class ProjectServerRegistry : IEnumerable<IProjectServer>
{
    private readonly List<IProjectServer> _servers = new() { new LocalProjectServer() };

    private IEnumerable<LocalProjectServer> LocalServers => _servers.OfType<LocalProjectServer>();

    public bool HasServerFor(Uri uri) => uri is not null && LocalServers.Any(s => s.Reads(uri));

    public IProject CreateProject(Uri uri) =>
        CreateProject(RhinoCode.StorageSites.CreateStorage(uri) ?? throw new StorageException($"No storage for \"{uri}\""));

    public IProject CreateProject(IStorage storage) => WhereReads(storage).FirstOrDefault()?.CreateProject(storage);

    public IEnumerable<IProjectServer> WhereReads(IStorage storage) => LocalServers.Where(s => storage is not null && s.Reads(storage.Uri));

    /// <summary>
    /// Codes outside projects get nothing from the project servers.
    /// </summary>
    public bool TryPrepareContext(LanguageIdentity languageId, RunContext context) => false;

    public IEnumerable<CodeParam> GetArguments(LanguageIdentity languageId) => _servers.SelectMany(s => s.GetArguments(languageId)).ToArray();

    public IEnumerator<IProjectServer> GetEnumerator() => _servers.GetEnumerator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

public enum ProjectCodeExposure
{
    Hidden,
    Legacy,
}

/// <summary>
/// A folder of a project, holding codes of one language spec.
/// </summary>
public class ProjectPath : LibraryPath
{
    public ProjectPath(Uri uri) : this(uri, LanguageSpec.Any)
    {
    }

    public ProjectPath(Uri uri, LanguageSpec languageSpec) : base(uri) => LanguageSpec = languageSpec ?? LanguageSpec.Any;

    public LanguageSpec LanguageSpec { get; }

    /// <summary>
    /// The root can not be removed.
    /// </summary>
    public bool IsReadOnly => IsRoot;

    public bool IsReadOnlyCollection => false;

    /// <summary>
    /// Problems of the folder (none: folders live in the project file).
    /// </summary>
    public bool TryDiagnose(out string diagnosis)
    {
        diagnosis = string.Empty;
        return false;
    }
}

/// <summary>
/// A semantic version: major.minor[.patch][-metadata].
/// </summary>
public sealed class ProjectVersion : IEquatable<ProjectVersion>
{
    public ProjectVersion(uint major, uint minor, string metadata) : this(major, minor, null, metadata)
    {
    }

    public ProjectVersion(uint major, uint minor, uint patch, string metadata) : this(major, minor, (uint?)patch, metadata)
    {
    }

    private ProjectVersion(uint major, uint minor, uint? patch, string metadata)
    {
        Major = major;
        Minor = minor;
        Patch = patch;
        Metadata = metadata ?? string.Empty;
    }

    public static ProjectVersion Default { get; } = new(0, 1, string.Empty);

    public uint Major { get; }
    public uint Minor { get; }
    public uint? Patch { get; }
    public string Metadata { get; }

    /// <summary>
    /// The version as it is built: a missing patch becomes the build number (days since 2000).
    /// </summary>
    public ProjectVersion BuildVersion => Patch.HasValue ? this : new(Major, Minor, (uint)(DateTime.UtcNow - new DateTime(2000, 1, 1)).TotalDays, Metadata);

    public static ProjectVersion Parse(string text)
    {
        text = text?.Trim() ?? throw new ArgumentNullException(nameof(text));
        var dash = text.IndexOf('-');
        var metadata = dash < 0 ? string.Empty : text[(dash + 1)..];
        var numbers = (dash < 0 ? text : text[..dash]).Split('.').Select(uint.Parse).ToArray();
        return numbers.Length switch
        {
            2 => new ProjectVersion(numbers[0], numbers[1], metadata),
            3 => new ProjectVersion(numbers[0], numbers[1], numbers[2], metadata),
            _ => throw new FormatException($"\"{text}\" is not a version"),
        };
    }

    public bool Equals(ProjectVersion other) => other is not null && ToString() == other.ToString();
    public override bool Equals(object obj) => Equals(obj as ProjectVersion);
    public override int GetHashCode() => ToString().GetHashCode();

    public override string ToString() =>
        (Patch.HasValue ? $"{Major}.{Minor}.{Patch}" : $"{Major}.{Minor}") + (Metadata.Length > 0 ? "-" + Metadata : string.Empty);
}

/// <summary>
/// A host application a project is built for.
/// </summary>
public sealed class HostIdentity
{
    public HostIdentity(string name, Version version, string processName = null)
    {
        Name = name;
        Version = version;
        ProcessName = processName ?? name;
    }

    public string Name { get; }
    public Version Version { get; }

    /// <summary>
    /// The name of the host's process, named in messages that ask to restart it.
    /// </summary>
    public string ProcessName { get; }

    public override string ToString() => $"{Name} {Version}";
}

public class ProjectBuildTarget
{
    public ProjectBuildTarget(string title, HostIdentity host)
    {
        Title = title;
        Host = host;
    }

    public string Title { get; }
    public HostIdentity Host { get; }

    public override string ToString() => Title;
}

public class ProjectPublishTarget
{
    public ProjectPublishTarget(string title, Uri location)
    {
        Title = title;
        Location = location;
    }

    public string Title { get; }

    /// <summary>
    /// The folder packages are published to; null when the setting is not set.
    /// </summary>
    public Uri Location { get; }

    public override string ToString() => Title;
}

/// <summary>
/// Author and publisher of a project; also kept in the editor's settings.
/// </summary>
public sealed class PublisherIdentity : ISerializable, IEquatable<PublisherIdentity>
{
    [DataConstructor]
    private PublisherIdentity()
    {
    }

    public PublisherIdentity(string email, string name, string company, string phone, string address, string country, Uri url)
    {
        Email = email ?? string.Empty;
        Name = name ?? string.Empty;
        Company = company ?? string.Empty;
        Phone = phone ?? string.Empty;
        Address = address ?? string.Empty;
        Country = country ?? string.Empty;
        Url = url;
    }

    public static PublisherIdentity Empty { get; } = new(null, null, null, null, null, null, null);

    public string Email { get; private set; } = string.Empty;
    public string Name { get; private set; } = string.Empty;
    public string Company { get; private set; } = string.Empty;
    public string Phone { get; private set; } = string.Empty;
    public string Address { get; private set; } = string.Empty;
    public string Country { get; private set; } = string.Empty;
    public Uri Url { get; private set; }

    public bool HasName => !string.IsNullOrWhiteSpace(Name);

    /// <summary>
    /// A publisher needs an email address.
    /// </summary>
    public bool IsValid => Email.Contains('@') && Email.Trim().Length > 2;

    public void Read(IReader reader)
    {
        Email = reader.TryReadString("email", out var email) ? email ?? string.Empty : string.Empty;
        Name = reader.TryReadString("name", out var name) ? name ?? string.Empty : string.Empty;
        Company = reader.TryReadString("company", out var company) ? company ?? string.Empty : string.Empty;
        Phone = reader.TryReadString("phone", out var phone) ? phone ?? string.Empty : string.Empty;
        Address = reader.TryReadString("address", out var address) ? address ?? string.Empty : string.Empty;
        Country = reader.TryReadString("country", out var country) ? country ?? string.Empty : string.Empty;
        Url = reader.TryReadUri("url", out var url) ? url : null;
    }

    public void Write(IWriter writer)
    {
        writer.WriteString("email", Email);
        writer.WriteString("name", Name);
        writer.WriteString("company", Company);
        writer.WriteString("phone", Phone);
        writer.WriteString("address", Address);
        writer.WriteString("country", Country);
        if (Url is not null)
            writer.WriteUri("url", Url);
    }

    public bool Equals(PublisherIdentity other) =>
        other is not null && Email == other.Email && Name == other.Name && Company == other.Company && Phone == other.Phone
        && Address == other.Address && Country == other.Country && Equals(Url, other.Url);

    public override bool Equals(object obj) => Equals(obj as PublisherIdentity);
    public override int GetHashCode() => HashCode.Combine(Email, Name, Company, Phone, Address, Country, Url);
    public static bool operator ==(PublisherIdentity a, PublisherIdentity b) => a is null ? b is null : a.Equals(b);
    public static bool operator !=(PublisherIdentity a, PublisherIdentity b) => !(a == b);

    public override string ToString() => HasName ? $"{Name} <{Email}>" : Email;
}

/// <summary>
/// A shared file of a project (e.g. an assembly).
/// </summary>
public sealed class ProjectResource
{
    public ProjectResource(Guid id, Uri uri)
    {
        Id = id;
        Uri = uri;
    }

    public Guid Id { get; }
    public string Title => Uri.GetEndpointTitle();
    public Uri Uri { get; }

    /// <summary>
    /// Loads the resource as an assembly when it is a local .dll file.
    /// </summary>
    public bool TryLoadAssembly(out Assembly assembly)
    {
        assembly = null;
        if (Uri is not { IsAbsoluteUri: true, IsFile: true } || !string.Equals(Path.GetExtension(Uri.LocalPath), ".dll", StringComparison.OrdinalIgnoreCase) || !File.Exists(Uri.LocalPath))
            return false;
        try
        {
            assembly = Assembly.LoadFrom(Uri.LocalPath);
            return true;
        }
        catch (Exception e) when (e is BadImageFormatException or IOException)
        {
            return false;
        }
    }

    public override string ToString() => Title;
}

public class ProjectResourcesChangedEventArgs : EventArgs
{
    public ProjectResourcesChangedEventArgs(ProjectResource resource) => Resource = resource;

    public ProjectResource Resource { get; }
}

/// <summary>
/// The shared files of a project.
/// </summary>
public class ProjectResources : IEnumerable<ProjectResource>
{
    private readonly List<ProjectResource> _resources = new();

    public event Action<ProjectResources, ProjectResourcesChangedEventArgs> Changed;

    /// <summary>
    /// Adds a file (once; adding it again gives the resource already there).
    /// </summary>
    public ProjectResource Add(Uri uri)
    {
        if (uri is null)
            throw new ArgumentNullException(nameof(uri));
        if (_resources.FirstOrDefault(r => r.Uri == uri) is { } existing)
            return existing;
        var resource = new ProjectResource(Guid.NewGuid(), uri);
        _resources.Add(resource);
        Changed?.Invoke(this, new ProjectResourcesChangedEventArgs(resource));
        return resource;
    }

    internal void Add(ProjectResource resource) => _resources.Add(resource);

    public bool Remove(Guid id) => _resources.FirstOrDefault(r => r.Id == id) is { } resource && Remove(resource);

    public bool Remove(ProjectResource resource)
    {
        if (!_resources.Remove(resource))
            return false;
        Changed?.Invoke(this, new ProjectResourcesChangedEventArgs(resource));
        return true;
    }

    public IEnumerator<ProjectResource> GetEnumerator() => _resources.GetEnumerator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

public class ProjectLibrariesChangedEventArgs : EventArgs
{
    public ProjectLibrariesChangedEventArgs(ILanguageLibrary library) => Library = library;

    internal ILanguageLibrary Library { get; }
}

/// <summary>
/// The shared libraries of a project. Changes are told only while <see cref="Events"/> is true;
/// <see cref="EventsFilter"/> IncludeLibrariesModified also tells changes inside the libraries.
/// </summary>
public class ProjectLibraries : IEnumerable<ILanguageLibrary>
{
    private readonly List<ILanguageLibrary> _libraries = new();
    private bool _events;

    public event Action<ProjectLibraries, ProjectLibrariesChangedEventArgs> Changed;

    public LibraryEventFilter EventsFilter { get; set; }

    public bool Events
    {
        get => _events;
        set
        {
            if (_events == value)
                return;
            _events = value;
            foreach (var library in _libraries)
                Watch(library, value);
        }
    }

    public void Add(ILanguageLibrary library)
    {
        if (library is null)
            throw new ArgumentNullException(nameof(library));
        if (_libraries.Any(l => l.Base == library.Base && l.LanguageSpec == library.LanguageSpec))
            throw new LibraryCodeExistsException($"Library \"{library.Base}\" is already in the project");
        _libraries.Add(library);
        if (_events)
            Watch(library, true);
        Raise(library);
    }

    public bool Remove(ILanguageLibrary library)
    {
        if (!_libraries.Remove(library))
            return false;
        if (_events)
            Watch(library, false);
        Raise(library);
        return true;
    }

    /// <summary>
    /// The library shared with the code's language.
    /// </summary>
    public bool TryFindLibrary(Code code, out ILanguageLibrary library)
    {
        library = code?.Language is { } language
            ? _libraries.FirstOrDefault(l => l.LanguageSpec.Matches(language.Id))
            : null;
        return library is not null;
    }

    private void Watch(ILanguageLibrary library, bool on)
    {
        library.Events = on;
        if (on)
            library.Changed += OnLibraryChanged;
        else
            library.Changed -= OnLibraryChanged;
    }

    private void OnLibraryChanged(ILibrary library)
    {
        if (EventsFilter.HasFlag(LibraryEventFilter.IncludeLibrariesModified))
            Raise(library as ILanguageLibrary);
    }

    private void Raise(ILanguageLibrary library)
    {
        if (_events)
            Changed?.Invoke(this, new ProjectLibrariesChangedEventArgs(library));
    }

    public IEnumerator<ILanguageLibrary> GetEnumerator() => _libraries.GetEnumerator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>
/// Build and publish settings of a project.
/// </summary>
public class ProjectSettings
{
    /// <summary>
    /// Relative to the project's folder; the project's name is added below it.
    /// </summary>
    public static Uri DefaultBuildPath { get; } = new("build", UriKind.Relative);

    /// <summary>
    /// The build folder: absolute, or relative to the project's folder; null for the default.
    /// </summary>
    public Uri BuildPath { get; set; }
    public ProjectBuildTarget BuildTarget { get; set; }
    public ProjectPublishTarget PublishTarget { get; set; }
}

public class ProjectStorageSetEventArgs : EventArgs
{
    public ProjectStorageSetEventArgs(IStorage previous) => Previous = previous;

    public IStorage Previous { get; }
}

public class ProjectResourcesSetEventArgs : EventArgs
{
    public ProjectResourcesSetEventArgs(ProjectResources previous) => Previous = previous;

    public ProjectResources Previous { get; }
}

public class ProjectLibrariesSetEventArgs : EventArgs
{
    public ProjectLibrariesSetEventArgs(ProjectLibraries previous) => Previous = previous;

    public ProjectLibraries Previous { get; }
}

public class ProjectReadOnlyStorageException : Exception
{
    public ProjectReadOnlyStorageException(string message) : base(message)
    {
    }
}

public class ProjectBuildException : Exception
{
    public ProjectBuildException(string message, Exception inner = null) : base(message, inner)
    {
    }
}

public class ProjectPublishException : Exception
{
    public ProjectPublishException(string message, Exception inner = null) : base(message, inner)
    {
    }
}

public class LibraryCodeExistsException : Exception
{
    public LibraryCodeExistsException(string message) : base(message)
    {
    }
}

public class LibraryCodeMissingException : Exception
{
    public LibraryCodeMissingException(string message) : base(message)
    {
    }
}
