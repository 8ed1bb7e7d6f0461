// Stand-in for the host's code runtime (Rhino.Runtime.Code.Languages): the base of the stand-in's
// languages (identity, status, capabilities, environments, code factory); their libraries are folder libraries.
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Projects.Local;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Storage.Local;
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Languages;

/// <summary>
/// A language of the stand-in runtime. It loads (<see cref="Start"/>) on a worker thread and then
/// reports ready; its codes run through <see cref="ExecuteAsync"/>.
/// </summary>
internal abstract class ScriptLanguage : ILanguage
{
    private int _started;

    protected ScriptLanguage(LanguageIdentity id, LanguageCapabilities capabilities, string commentMark, IEnvirons environs, params IStorageFilter[] filters)
    {
        Id = id;
        Status = new LanguageStatus(this);
        Capabilities = capabilities;
        Support = new LanguageSupport(capabilities, FormatText, GetLibrary);
        CommentMark = commentMark;
        Environs = environs;
        StorageFilters = filters;
    }

    /// <summary>
    /// The language's formatter; a language without one has no CanFormat.
    /// </summary>
    protected virtual string FormatText(string text, FormatOptions options) => text;

    /// <summary>
    /// The language's help library (name null) or a named one; a language without any has null.
    /// </summary>
    protected virtual Editing.EditorLibrary GetLibrary(string name) => null;

    public LanguageIdentity Id { get; }
    public LanguageStatus Status { get; }
    public LanguageCapabilities Capabilities { get; }
    public LanguageSupport Support { get; }
    public abstract LanguageRuntime Runtime { get; }
    public IEnvirons Environs { get; }
    public IEnumerable<IStorageFilter> StorageFilters { get; }

    /// <summary>
    /// The mark of a line comment, which also starts the header's directive lines.
    /// </summary>
    internal string CommentMark { get; }

    /// <summary>
    /// The text of a new script.
    /// </summary>
    protected abstract string DefaultText { get; }

    /// <summary>
    /// The language's environment folder under the runtime's root folder.
    /// </summary>
    internal static string RootOf(string folder) => Path.Combine(RhinoCode.Directory, "languages", folder);

    public Code CreateCode() => CreateCode(Guid.NewGuid());
    public Code CreateCode(Guid id) => CreateCode(id, DefaultText);
    public Code CreateCode(Guid id, string text) => new(this, id, text);
    public Code CreateCode(Guid id, IStorage storage) => new(this, id, storage);

    public ILanguageLibrary CreateLibrary(Uri uri) => new LocalProject.FolderLanguageLibrary(RhinoCode.StorageSites.OfType<LocalStorageSite>().First(), uri, Id, uri.GetEndpointTitle());

    /// <summary>
    /// Loads the language once; its status reports the progress and ends ready (or failed).
    /// </summary>
    internal void Start()
    {
        if (Interlocked.Exchange(ref _started, 1) == 1)
            return;
        try
        {
            Status.Report(new ProgressReport($"Loading {Id.Name}", 0f), false);
            (Environs as FolderEnvirons)?.Load();
            Load();
            Status.Report(new ProgressReport($"{Id.Name} is ready", 1f, true), true);
            RhinoCode.Logger.Info($"Language loaded: {Id}");
        }
        catch (Exception ex)
        {
            Status.Report(new ProgressReport($"{Id.Name} failed to load: {ex.Message}", 1f, true), false);
            RhinoCode.Logger.Error($"Language failed to load: {Id} | {ex}");
        }
    }

    protected virtual void Load()
    {
    }

    /// <summary>
    /// Runs the code; what it prints goes to the context's streams. Compile errors are set as the
    /// code's diagnostics; failures throw <see cref="ExecuteException"/>.
    /// </summary>
    internal abstract Task ExecuteAsync(Code code, RunContext context);

    /// <summary>
    /// Sets the code's syntax errors as its diagnostics, when the language checks text as it changes.
    /// </summary>
    internal virtual void DiagnoseText(Code code)
    {
    }

    /// <summary>
    /// The path a code's text is compiled under: its file, or its title.
    /// </summary>
    internal static string PathOf(Code code) => code.Uri is { IsAbsoluteUri: true, IsFile: true } uri ? uri.LocalPath : code.Title;

    internal static CodeReference ReferenceOf(Code code, TextPosition position) => new(code.Uri ?? StorageExtensions.EmptyUri, position);

    /// <summary>
    /// Sets the compile messages as the code's diagnostics and throws for the errors.
    /// </summary>
    internal static void Diagnose(Code code, IReadOnlyCollection<Diagnostic> diagnostics)
    {
        code.Diagnostics.Set(diagnostics);
        var errors = diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error).ToArray();
        if (errors.Length == 0)
            return;
        var first = errors[0];
        var compile = new CompileException($"{code.Title} does not compile: {first.Message}", errors);
        throw new ExecuteException($"{first.Message} (line {first.Reference?.Position.Line})", first.Reference?.Position, compile);
    }

    public override string ToString() => Id.ToString();
}
