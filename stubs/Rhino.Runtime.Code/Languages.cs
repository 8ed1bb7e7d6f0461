// Stand-in for the host's code runtime (Rhino.Runtime.Code.Languages): language specs and
// identities, the language registry and load status.
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Languages;

/// <summary>
/// A language selector: a language id ("python", "csharp" ...) and an optional version prefix,
/// written "id" or "id@version"; "*" selects any language.
/// </summary>
public class LanguageSpec : IEquatable<LanguageSpec>
{
    public LanguageSpec(string spec)
    {
        spec = (spec ?? "*").Trim();
        var at = spec.IndexOf('@');
        Id = (at < 0 ? spec : spec[..at]).Trim().ToLowerInvariant();
        if (Id.Length == 0)
            Id = "*";
        if (at >= 0 && Version.TryParse(Normalize(spec[(at + 1)..]), out var version))
            Version = version;
    }

    public LanguageSpec(string id, Version version) : this(id) => Version = version;

    private static string Normalize(string version) => version.Contains('.') ? version.Trim() : version.Trim() + ".0";

    public static LanguageSpec Any { get; } = new("*");
    public static LanguageSpec Python { get; } = new("python");
    public static LanguageSpec Python3 { get; } = new("python@3");
    public static LanguageSpec Python2 { get; } = new("ironpython@2");
    public static LanguageSpec IronPython { get; } = new("ironpython");
    public static LanguageSpec IronPython2 { get; } = new("ironpython@2");
    public static LanguageSpec CSharp { get; } = new("csharp");
    public static LanguageSpec VisualBasic { get; } = new("vb");
    public static LanguageSpec Markdown { get; } = new("markdown");

    public string Id { get; }
    public Version Version { get; }
    public bool IsAny => Id == "*";

    /// <summary>
    /// True when <paramref name="other"/> is selected by this spec: same id (or this is Any) and
    /// a version that starts with this spec's version.
    /// </summary>
    public bool Matches(LanguageSpec other)
    {
        if (other is null)
            return false;
        if (IsAny)
            return true;
        if (Id != other.Id)
            return false;
        if (Version is null)
            return true;
        if (other.Version is null)
            return false;
        return Version.Major == other.Version.Major
            && (Version.Minor <= 0 || Version.Minor == other.Version.Minor);
    }

    public bool Equals(LanguageSpec other) => other is not null && Id == other.Id && Equals(Version, other.Version);
    public override bool Equals(object obj) => obj is LanguageSpec spec && Equals(spec);
    public override int GetHashCode() => HashCode.Combine(Id, Version);
    public static bool operator ==(LanguageSpec a, LanguageSpec b) => a is null ? b is null : a.Equals(b);
    public static bool operator !=(LanguageSpec a, LanguageSpec b) => !(a == b);

    public override string ToString() => Version is null ? Id : $"{Id}@{Version}";
}

/// <summary>
/// Exact identity of a loaded language.
/// </summary>
public class LanguageIdentity
{
    public LanguageIdentity(string id, string name, Version version)
    {
        Spec = new LanguageSpec(id, version);
        Name = name;
        Version = version;
    }

    public LanguageSpec Spec { get; }
    public string Name { get; }
    public Version Version { get; }

    /// <summary>
    /// The spec stored in snapshots: id and major version.
    /// </summary>
    public LanguageSpec LanguageSnaphotSpec => new(Spec.Id, new Version(Version.Major, 0));

    public static implicit operator LanguageSpec(LanguageIdentity id) => id?.Spec;

    public override string ToString() => $"{Name} ({Spec})";
}

public delegate void LanguageStatusEventHandler(ILanguage language, ProgressChangedEventArgs args);

/// <summary>
/// Load status of a language, with progress and a change event.
/// </summary>
public class LanguageStatus
{
    private readonly ILanguage _language;

    public LanguageStatus(ILanguage language) => _language = language;

    public bool IsReady { get; private set; }
    public bool IsComplete { get; private set; }
    public bool IsWaiting => !IsComplete;
    public ProgressReport Progress { get; private set; } = new("Waiting", 0f);

    public event LanguageStatusEventHandler StatusChanged;

    public void Report(ProgressReport progress, bool ready)
    {
        Progress = progress;
        IsComplete = progress.IsComplete;
        IsReady = ready && progress.IsComplete;
        StatusChanged?.Invoke(_language, new ProgressChangedEventArgs(progress));
    }
}

/// <summary>
/// A library of codes bound to one language.
/// </summary>
public interface ILanguageLibrary : ILibrary
{
    string Name { get; }
}

/// <summary>
/// Completion options (a layer: unset values come from the layer below).
/// </summary>
public partial class CompleteOptions
{
}

/// <summary>
/// Which diagnostics to show (a layer: unset values come from the layer below).
/// </summary>
public partial class DiagnoseOptions
{
}

/// <summary>
/// Options of formatting a code.
/// </summary>
public class FormatOptions
{
    public bool IndentWithSpaces { get; set; } = true;
}

public class LanguageLoadProgressReport
{
    public LanguageLoadProgressReport(string message) => Message = message;

    public string Message { get; }
}

/// <summary>
/// A registered language.
/// </summary>
public interface ILanguage
{
    LanguageIdentity Id { get; }
    LanguageStatus Status { get; }
    IEnvirons Environs { get; }
    IEnumerable<IStorageFilter> StorageFilters { get; }
    Code CreateCode(Guid id, string text);
    Code CreateCode(Guid id, IStorage storage);
}

/// <summary>
/// The languages of the runtime.
/// </summary>
public class LanguageRegistry : IEnumerable<ILanguage>
{
    private readonly List<ILanguage> _languages = new();

    public void Register(ILanguage language) => _languages.Add(language);

    public IEnumerable<ILanguage> WherePasses(LanguageSpec spec) => _languages.Where(l => (spec ?? LanguageSpec.Any).Matches(l.Id));

    public ILanguage QueryLatest(LanguageSpec spec) => WherePasses(spec).OrderByDescending(l => l.Id.Version).FirstOrDefault();

    /// <summary>
    /// The latest language the code asks for; a code that asks for any language is matched by the
    /// extension of its file.
    /// </summary>
    public ILanguage QueryLatest(ICode code)
    {
        if (code.LanguageSpec is { IsAny: false } spec)
            return QueryLatest(spec);
        var extension = Path.GetExtension(code.Uri?.LocalPath ?? string.Empty).TrimStart('.');
        return _languages.Where(l => l.StorageFilters.OfType<IStorageExtensionFilter>().Any(f => f.Extensions.Contains(extension, StringComparer.OrdinalIgnoreCase)))
                         .OrderByDescending(l => l.Id.Version)
                         .FirstOrDefault();
    }

    public async Task WaitStatusCompleteAsync(LanguageSpec spec)
    {
        while (WherePasses(spec).Any(l => !l.Status.IsComplete))
            await Task.Delay(10);
    }

    public IEnumerator<ILanguage> GetEnumerator() => _languages.GetEnumerator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}
