// Stand-in for the host's code runtime (Rhino.Runtime.Code.Storage.StorageEntry): a template that
// points at a stored script (or carries the text of a code) and creates a Code from it.
using Rhino.Runtime.Code.Languages;

namespace Rhino.Runtime.Code.Storage;

/// <summary>
/// A pointer to a stored script: its URI, title and language (taken from the file extension
/// unless given). <see cref="CreateCode"/> loads the script from its storage, or uses the text
/// when there is no stored file.
/// </summary>
public class StorageEntry : Template, ICode
{
    private readonly IStorage _storage;

    public StorageEntry()
    {
        Id = Guid.NewGuid();
    }

    public StorageEntry(Uri uri) : this()
    {
        Uri = uri ?? throw new ArgumentNullException(nameof(uri));
        Title = uri.GetEndpointTitle();
        SetLanguageSpec();
    }

    public StorageEntry(IStorage storage) : this(storage, null)
    {
    }

    public StorageEntry(IStorage storage, LanguageSpec languageSpec) : this()
    {
        _storage = storage ?? throw new ArgumentNullException(nameof(storage));
        Uri = storage.Uri;
        Title = storage.Title;
        if (languageSpec is null)
            SetLanguageSpec();
        else
            LanguageSpec = languageSpec;
    }

    public StorageEntry(ICode code) : this(code, null)
    {
    }

    /// <summary>
    /// A copy of the code; a relative URI of the code is resolved against <paramref name="uri"/>
    /// (a folder), else the code's URI is kept, else <paramref name="uri"/> is taken.
    /// </summary>
    public StorageEntry(ICode code, Uri uri)
    {
        Id = code.Id == Guid.Empty ? Guid.NewGuid() : code.Id;
        Title = code.Title;
        Text = code.Text;
        LanguageSpec = code.LanguageSpec ?? LanguageSpec.Any;
        Uri = code.Uri switch
        {
            null => null,
            { IsAbsoluteUri: true } absolute => absolute,
            { } relative when uri is { IsAbsoluteUri: true } => new Uri(uri.ToDirectoryUri(), relative),
            { } relative => relative,
        };
        Inputs = code.Inputs?.ToArray() ?? Array.Empty<CodeParam>();
        Outputs = code.Outputs?.ToArray() ?? Array.Empty<CodeParam>();
    }

    public static bool TryCreate(Uri uri, out StorageEntry entry)
    {
        entry = uri is { IsAbsoluteUri: true } && !uri.IsDirectoryUri() && RhinoCode.StorageSites.Exists(uri) ? new StorageEntry(uri) : null;
        return entry is not null;
    }

    /// <summary>
    /// Takes the language from the URI's file extension (Any when no language claims it).
    /// </summary>
    protected void SetLanguageSpec()
    {
        LanguageSpec = LanguageSpec.Any;
        LanguageSpec = Uri is not null && RhinoCode.Languages.QueryLatest(this) is { } language ? language.Id : LanguageSpec.Any;
    }

    /// <summary>
    /// The text carried, else the stored script's text as it is now (null when it can not be read).
    /// </summary>
    string ICode.Text => Text ?? LoadText();

    private string LoadText()
    {
        try
        {
            var storage = _storage ?? (Uri is { IsAbsoluteUri: true } ? RhinoCode.StorageSites.CreateStorage(Uri) : null);
            return storage is not null && RhinoCode.StorageSites.Exists(storage.Uri) ? storage.Load()?.Data?.GetCharacters() : null;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or StorageException)
        {
            return null;
        }
    }

    public override Code CreateCode()
    {
        var language = GetLanguage();
        IStorage storage = null;
        if (Uri is not null)
            storage = _storage ?? RhinoCode.StorageSites.CreateStorage(Uri);
        Code code;
        if (storage is not null && (RhinoCode.StorageSites.Exists(storage.Uri) || !HasText()))
            code = language.CreateCode(Id, storage);
        else
        {
            code = language.CreateCode(Id, Text ?? string.Empty);
            code.SetTitle(this);
        }
        return code;
    }

    /// <summary>
    /// The same code: same id, or same stored URI.
    /// </summary>
    public override bool Equals(ICode other) =>
        other is not null && (other.Id == Id || (Uri is not null && other.Uri is not null && Uri == other.Uri));

    public override string ToString() => Title ?? Uri?.ToString() ?? Id.ToString();
}
