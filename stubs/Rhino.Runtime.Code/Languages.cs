// Stand-in for the host's code runtime (Rhino.Runtime.Code.Languages): language specs, identities,
// capabilities, support and engines, the language registry, load status and script templates.
using System.Reflection;
using Rhino.Runtime.Code.Editing;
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
    /// The family and major version of this spec.
    /// </summary>
    public LanguageTaxon Taxon => new(Id, Version);

    /// <summary>
    /// True when <paramref name="other"/> is selected by this spec: same id or family (or this is
    /// Any) and a version that starts with this spec's version.
    /// </summary>
    public bool Matches(LanguageSpec other)
    {
        if (other is null)
            return false;
        if (IsAny)
            return true;
        if (Id != other.Id && Id != LanguageTaxon.FamilyOf(other.Id))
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

    /// <summary>
    /// The language family and major version, e.g. "python@2" for IronPython 2.
    /// </summary>
    public LanguageSpec LanguageFamilyMajorSpec => new(Taxon.Family, new Version(Version.Major, 0));

    public LanguageTaxon Taxon => Spec.Taxon;

    public static implicit operator LanguageSpec(LanguageIdentity id) => id?.Spec;

    public override string ToString() => $"{Name} ({Spec})";
}

/// <summary>
/// A language's family ("python" for Python and IronPython) and its id, family plus major version.
/// </summary>
public class LanguageTaxon
{
    public LanguageTaxon(string id, Version version)
    {
        Family = FamilyOf(id);
        Id = version is null ? id : $"{id}{version.Major}";
    }

    public string Id { get; }
    public string Family { get; }

    internal static string FamilyOf(string id) => id == "ironpython" ? "python" : id;

    public override string ToString() => Id;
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
public partial class CompleteOptions : IEquatable<CompleteOptions>
{
    public CompleteOptions()
    {
    }

    public CompleteOptions(CompleteOptions other)
    {
        Nested = other?.Nested;
        Snippets = other?.Snippets;
        WordBased = other?.WordBased;
    }

    public bool? Nested { get; set; }
    public bool? Snippets { get; set; }
    public bool? WordBased { get; set; }

    /// <summary>
    /// <paramref name="a"/> with every value set in <paramref name="b"/> applied over it.
    /// </summary>
    public static CompleteOptions operator ^(CompleteOptions a, CompleteOptions b) => new(a)
    {
        Nested = b?.Nested ?? a?.Nested,
        Snippets = b?.Snippets ?? a?.Snippets,
        WordBased = b?.WordBased ?? a?.WordBased,
    };

    public bool Equals(CompleteOptions other) => other is not null && Nested == other.Nested && Snippets == other.Snippets && WordBased == other.WordBased;
    public override bool Equals(object obj) => obj is CompleteOptions other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(Nested, Snippets, WordBased);
}

/// <summary>
/// Which diagnostics to show (a layer: unset values come from the layer below).
/// </summary>
public partial class DiagnoseOptions : IEquatable<DiagnoseOptions>
{
    public bool? Infos { get; set; }
    public bool? Warnings { get; set; }

    /// <summary>
    /// <paramref name="a"/> with every value set in <paramref name="b"/> applied over it.
    /// </summary>
    public static DiagnoseOptions operator ^(DiagnoseOptions a, DiagnoseOptions b) => new()
    {
        Infos = b?.Infos ?? a?.Infos,
        Warnings = b?.Warnings ?? a?.Warnings,
    };

    public bool Equals(DiagnoseOptions other) => other is not null && Infos == other.Infos && Warnings == other.Warnings;
    public override bool Equals(object obj) => obj is DiagnoseOptions other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(Infos, Warnings);
}

/// <summary>
/// Options of formatting a code.
/// </summary>
public class FormatOptions
{
    public bool IndentWithSpaces { get; set; } = true;
}

/// <summary>
/// Thrown when a language lacks a feature (formatting, running ...).
/// </summary>
public class LanguageFeatureNotSupportedException : Exception
{
    public LanguageFeatureNotSupportedException(string message) : base(message)
    {
    }
}

public class LanguageLoadProgressReport
{
    public LanguageLoadProgressReport(string message) => Message = message;

    public string Message { get; }
}

/// <summary>
/// What a language can do and how it is edited.
/// </summary>
public class LanguageCapabilities
{
    public EditorKind EditorKind { get; init; }
    public bool CanExecute { get; init; }
    public bool CanDebug { get; init; }
    public bool CanComplete { get; init; }
    public bool CanDiagnose { get; init; }
    public bool CanFormat { get; init; }
    public bool CanTrace { get; init; }
}

/// <summary>
/// Editor-support services of a language.
/// </summary>
public class LanguageSupport
{
    private readonly Func<string, FormatOptions, string> _formatter;
    private readonly Func<string, EditorLibrary> _library;

    public LanguageSupport(LanguageCapabilities capabilities, Func<string, FormatOptions, string> formatter = null, Func<string, EditorLibrary> library = null)
    {
        Capabilities = capabilities;
        _formatter = formatter;
        _library = library;
    }

    public LanguageCapabilities Capabilities { get; }

    /// <summary>
    /// The text formatted by the language's formatter.
    /// </summary>
    public string Format(string text, FormatOptions options) =>
        _formatter is not null && Capabilities.CanFormat
            ? _formatter(text, options)
            : throw new LanguageFeatureNotSupportedException("Language does not support formatting");

    /// <summary>
    /// The language's help library (null when the language has none).
    /// </summary>
    public EditorLibrary GetLibrary() => _library?.Invoke(null);

    /// <summary>
    /// A named help library of the language (null when the language has none of that name).
    /// </summary>
    public EditorLibrary GetLibrary(string name) => _library?.Invoke(name);
}

/// <summary>
/// The execution engine of a language.
/// </summary>
public abstract class LanguageRuntime
{
    /// <summary>
    /// The assemblies the engine generated from scripts so far.
    /// </summary>
    public abstract IEnumerable<Assembly> GetGeneratedAssemblies();

    /// <summary>
    /// Drops the engine's state (modules, caches) and keeps the engine.
    /// </summary>
    public abstract void Reset();

    /// <summary>
    /// Creates the engine anew.
    /// </summary>
    public abstract void Reload();
}

/// <summary>
/// A registered language.
/// </summary>
public interface ILanguage
{
    LanguageIdentity Id { get; }
    LanguageStatus Status { get; }
    LanguageCapabilities Capabilities { get; }
    LanguageSupport Support { get; }
    LanguageRuntime Runtime { get; }
    IEnvirons Environs { get; }
    IEnumerable<IStorageFilter> StorageFilters { get; }
    Code CreateCode();
    Code CreateCode(Guid id);
    Code CreateCode(Guid id, string text);
    Code CreateCode(Guid id, IStorage storage);
    ILanguageLibrary CreateLibrary(Uri uri);
}

/// <summary>
/// A filtered view of the languages, with the registry's queries.
/// </summary>
public class LanguageRegistryQuery : IEnumerable<ILanguage>
{
    private readonly Func<IEnumerable<ILanguage>> _source;

    internal LanguageRegistryQuery(Func<IEnumerable<ILanguage>> source) => _source = source;

    public IEnumerable<ILanguage> WherePasses(LanguageSpec spec) => this.Where(l => (spec ?? LanguageSpec.Any).Matches(l.Id)).ToArray();

    public ILanguage QueryLatest(LanguageSpec spec) => WherePasses(spec).OrderByDescending(l => l.Id.Version).FirstOrDefault();

    /// <summary>
    /// The latest language the code asks for; a code that asks for any language is matched by the
    /// extension of its file.
    /// </summary>
    public ILanguage QueryLatest(ICode code) => QueryLatest(code, false);

    /// <summary>
    /// As <see cref="QueryLatest(ICode)"/>; with <paramref name="readyOnly"/> only languages that
    /// are ready are considered.
    /// </summary>
    public ILanguage QueryLatest(ICode code, bool readyOnly) => WhereLoads(code, readyOnly).OrderByDescending(l => l.Id.Version).FirstOrDefault();

    /// <summary>
    /// The languages that can load the code: those its spec selects or, for a code of any
    /// language, those whose storage filters take its file extension.
    /// </summary>
    public IEnumerable<ILanguage> WhereLoads(ICode code, bool readyOnly)
    {
        if (code is null)
            return Array.Empty<ILanguage>();
        IEnumerable<ILanguage> found;
        if (code.LanguageSpec is { IsAny: false } spec)
            found = WherePasses(spec);
        else
            found = WhereExtension(Path.GetExtension(code.Uri?.IsAbsoluteUri == true ? code.Uri.LocalPath : code.Uri?.OriginalString ?? string.Empty));
        return found.Where(l => !readyOnly || l.Status.IsReady).ToArray();
    }

    /// <summary>
    /// The languages whose storage filters take the file extension (".py" or "py").
    /// </summary>
    internal IEnumerable<ILanguage> WhereExtension(string extension)
    {
        extension = extension?.TrimStart('.') ?? string.Empty;
        return extension.Length == 0
            ? Array.Empty<ILanguage>()
            : this.Where(l => l.StorageFilters.OfType<IStorageExtensionFilter>().Any(f => f.Extensions.Contains(extension, StringComparer.OrdinalIgnoreCase))).ToArray();
    }

    public IEnumerator<ILanguage> GetEnumerator() => _source().GetEnumerator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>
/// The languages of the runtime.
/// </summary>
public class LanguageRegistry : LanguageRegistryQuery
{
    /// <summary>
    /// Follows language loading for a host.
    /// </summary>
    public interface ILanguageLoadReporter
    {
    }

    private readonly List<ILanguage> _languages;

    public LanguageRegistry() : this(new List<ILanguage>())
    {
    }

    private LanguageRegistry(List<ILanguage> languages) : base(() => Snapshot(languages)) => _languages = languages;

    private static ILanguage[] Snapshot(List<ILanguage> languages)
    {
        lock (languages)
            return languages.ToArray();
    }

    public void Register(ILanguage language)
    {
        lock (_languages)
            _languages.Add(language);
    }

    public LanguageRegistryQuery Where(Func<ILanguage, bool> predicate) => new(() => Snapshot(_languages).Where(predicate));

    /// <summary>
    /// The languages the spec selects that are still loading.
    /// </summary>
    public IEnumerable<ILanguage> QueryAwaiting(LanguageSpec spec) => WherePasses(spec).Where(l => l.Status.IsWaiting).ToArray();

    public Task WaitStatusCompleteAsync(LanguageSpec spec) => WaitStatusCompleteAsync(spec, null);

    /// <summary>
    /// Completes once every language the spec selects has finished loading; the responder hears
    /// of every status change on the way.
    /// </summary>
    public async Task WaitStatusCompleteAsync(LanguageSpec spec, ProgressStatusResponder responder)
    {
        var languages = WherePasses(spec).ToArray();
        void OnStatusChanged(ILanguage language, ProgressChangedEventArgs args)
        {
            responder.StatusChanged(language, args);
            responder.LoadProgressChanged(new LanguageLoadProgressReport($"{language.Id.Name}: {args.Report.Message}"));
        }
        if (responder is not null)
            foreach (var language in languages)
                language.Status.StatusChanged += OnStatusChanged;
        try
        {
            while (languages.Any(l => l.Status.IsWaiting))
                await Task.Delay(10);
        }
        finally
        {
            if (responder is not null)
                foreach (var language in languages)
                    language.Status.StatusChanged -= OnStatusChanged;
        }
    }
}

/// <summary>
/// An in-memory script template: language, title and text.
/// </summary>
public class TemplateScript : Template
{
    public TemplateScript(ICode source) : this(source.LanguageSpec, source.Title, source.Text)
    {
        Uri = source.Uri;
    }

    public TemplateScript(LanguageSpec spec, string title, string text)
    {
        Id = Guid.NewGuid();
        LanguageSpec = spec ?? LanguageSpec.Any;
        Title = title;
        Text = text;
    }

    public override Code CreateCode()
    {
        var code = GetLanguage().CreateCode(Guid.NewGuid(), Text ?? string.Empty);
        code.SetTitle(this);
        return code;
    }
}
