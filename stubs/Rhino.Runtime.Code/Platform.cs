// Stand-in for the host's code runtime (Rhino.Runtime.Code.Platform): the platforms that run
// codes. One stand-in platform, "host", which is always ready.
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Registry;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Platform;

public enum PlatfromErrorSource
{
    Display,
}

public class PlatfromErrorArgs : EventArgs
{
    public PlatfromErrorArgs(PlatfromErrorSource source, Exception exception)
    {
        Source = source;
        Exception = exception;
    }

    public PlatfromErrorSource Source { get; }
    public Exception Exception { get; }
}

public delegate void PlatformErrorHandler(IPlatform platform, PlatfromErrorArgs args);

public delegate void PlatformEventHandler(IPlatform platform);

/// <summary>
/// A platform selector: a platform name, or any platform.
/// </summary>
public class PlatformSpec
{
    internal PlatformSpec(string name) => Name = string.IsNullOrWhiteSpace(name) ? "*" : name.Trim();

    public static PlatformSpec Any { get; } = new("*");

    internal string Name { get; }

    internal bool Matches(IPlatform platform) => Name == "*" || string.Equals(Name, platform.Id.Name, StringComparison.OrdinalIgnoreCase);

    public override string ToString() => Name;
}

public class PlatformIdentity
{
    internal PlatformIdentity(string name, Version version)
    {
        Name = name;
        Version = version;
    }

    public string Name { get; }
    internal Version Version { get; }

    public override string ToString() => $"{Name} {Version}";
}

public class PlatformStatus
{
    public bool IsReady { get; internal set; }
}

/// <summary>
/// An assembly the platform gives scripts as a reference.
/// </summary>
public class PlatformReference
{
    internal PlatformReference(string path) => Path = path;

    public string Path { get; }
}

/// <summary>
/// Telemetry of a platform; the stand-in writes each message to the runtime's log.
/// </summary>
public class PlatformTelemetry
{
    public void Send(string eventName, string data) => RhinoCode.Logger.Info($"Telemetry \"{eventName}\": {data}");
}

/// <summary>
/// Identifies one pause of the platforms' activity (e.g. while packages are restored).
/// </summary>
public class PauseContext
{
    public PauseContext(Guid id, string title)
    {
        Id = id;
        Title = title;
    }

    internal Guid Id { get; }
    internal string Title { get; }
}

/// <summary>
/// A host platform that runs codes.
/// </summary>
public interface IPlatform
{
    PlatformIdentity Id { get; }
    PlatformStatus Status { get; }
    IEnumerable<EditorLibrary> EditorLibraries { get; }
    IEnumerable<PlatformReference> References { get; }
    PlatformTelemetry Telemetry { get; }
    event PlatformErrorHandler Errored;
    event PlatformEventHandler Unloaded;
    IDebugControls CreateDebugControls();
}

/// <summary>
/// The stand-in host: ready from the start; gives scripts the core libraries and the runtime as
/// references; its help libraries are HostHelpLibraries.
/// </summary>
internal sealed class HostPlatform : IPlatform
{
    public PlatformIdentity Id { get; } = new("host", new Version(1, 0));
    public PlatformStatus Status { get; } = new() { IsReady = true };
    public IEnumerable<EditorLibrary> EditorLibraries => HostHelpLibraries.All;
    public PlatformTelemetry Telemetry { get; } = new();

    public IEnumerable<PlatformReference> References { get; } = new[]
    {
        typeof(object), typeof(Console), typeof(Enumerable), typeof(List<>), typeof(Uri), typeof(File), typeof(RhinoCode),
    }.Select(t => t.Assembly.Location)
     .Append(Path.Combine(Path.GetDirectoryName(typeof(object).Assembly.Location)!, "System.Runtime.dll"))
     .Append(Path.Combine(Path.GetDirectoryName(typeof(object).Assembly.Location)!, "System.Collections.dll"))
     .Where(File.Exists)
     .Distinct()
     .Select(p => new PlatformReference(p))
     .ToArray();

    public event PlatformErrorHandler Errored;
    public event PlatformEventHandler Unloaded;

    public IDebugControls CreateDebugControls() => new ScriptDebugControls();
}

/// <summary>
/// The platforms of the runtime.
/// </summary>
public class PlatformRegistry : IEnumerable<IPlatform>
{
    private readonly List<IPlatform> _platforms = new();
    private readonly Stack<PauseContext> _pauses = new();

    internal PlatformRegistry() => Register(new HostPlatform());

    public event ItemRegisterd<IPlatform> Registered;

    /// <summary>
    /// The file filters of the platforms' own file kinds (the stand-in host has none).
    /// </summary>
    public IEnumerable<IStorageFilter> StorageFilters => Array.Empty<IStorageFilter>();

    internal void Register(IPlatform platform)
    {
        lock (_platforms)
            _platforms.Add(platform);
        Registered?.Invoke(platform);
    }

    /// <summary>
    /// Pauses the platforms' activity until <see cref="Resume"/>; the stand-in host has no
    /// activity of its own and logs the pause.
    /// </summary>
    public void Pause(PauseContext context)
    {
        lock (_pauses)
            _pauses.Push(context);
        RhinoCode.Logger.Info($"Platforms paused: {context.Title}");
    }

    public void Resume()
    {
        PauseContext context;
        lock (_pauses)
            if (!_pauses.TryPop(out context))
                return;
        RhinoCode.Logger.Info($"Platforms resumed: {context.Title}");
    }

    public IEnumerable<IPlatform> WherePasses(PlatformSpec spec) => this.Where(p => (spec ?? PlatformSpec.Any).Matches(p)).ToArray();

    public IPlatform QueryLatest(PlatformSpec spec) => WherePasses(spec).OrderByDescending(p => p.Id.Version).FirstOrDefault();

    public IEnumerator<IPlatform> GetEnumerator()
    {
        lock (_platforms)
            return _platforms.ToList().GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}
