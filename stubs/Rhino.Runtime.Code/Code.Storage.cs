// Stand-in for the host's code runtime (Rhino.Runtime.Code.Code): a code's storage binding, its
// stage copy under the runtime's root folder, and reverting to stored states.
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code;

public partial class Code
{
    public sealed class CodeStorageSetEventArgs : EventArgs
    {
        public CodeStorageSetEventArgs(IStorage previous) => Previous = previous;
        public IStorage Previous { get; }
    }

    private string _storedText;
    private string _stagedText;

    /// <summary>
    /// A code loaded from a storage; a stage storage becomes the code's stage
    /// (the code then has no storage of its own).
    /// </summary>
    public Code(Languages.ILanguage language, Guid id, IStorage storage) : this(language, id, string.Empty)
    {
        var text = storage.Load().Data.GetCharacters();
        if (storage is Rhino.Runtime.Code.Storage.StageStorage stage)
        {
            StageStorage = stage;
            Text.Set(text);
            _stagedText = Text;
        }
        else
        {
            Storage = storage;
            Title = storage.Title;
            Text.Set(text);
            _storedText = Text;
        }
    }

    public Uri Uri => Storage?.Uri;

    public bool HasStorage => Storage is not null;
    public IStorage Storage { get; private set; }
    public IStorage StageStorage { get; private set; }

    /// <summary>
    /// Unsaved without a storage; else Saved when the text is what was last loaded or stored.
    /// </summary>
    public StorageStatus StoredStatus => Storage is null
        ? StorageStatus.Unsaved
        : (_storedText == Text ? StorageStatus.Saved : StorageStatus.Dirty);

    public StageStatus StoredStageStatus => StageStorage is null || _stagedText != Text
        ? StageStatus.Unstaged
        : StageStatus.Staged;

    public event CodeEventHandler<CodeStorageSetEventArgs> StorageSet;

    /// <summary>
    /// Reads the text from the storage again, replacing edits.
    /// </summary>
    public void Load()
    {
        if (Storage is null)
            throw new CodeException($"Code \"{Title}\" has no storage");
        var text = Storage.Load().Data.GetCharacters();
        // Kept before the text change is announced, so that its listeners see the code saved.
        _storedText = text;
        Text.Set(text);
        Title = Storage.Title;
    }

    /// <summary>
    /// Reloads after a change of the storage (outside edit, rename); a code with unsaved edits
    /// keeps them and answers false.
    /// </summary>
    public bool TryLoad()
    {
        if (Storage is null)
            return false;
        Title = Storage.Title;
        if (StoredStatus == StorageStatus.Dirty)
            return false;
        try
        {
            Load();
            return true;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or StorageException)
        {
            return false;
        }
    }

    public void Store()
    {
        if (Storage is null)
            throw new CodeException($"Code \"{Title}\" has no storage");
        // Saved before the storage tells its listeners of the save.
        var previous = _storedText;
        _storedText = Text;
        try
        {
            Storage.Store(new StorageCharData(Text));
        }
        catch
        {
            _storedText = previous;
            throw;
        }
    }

    public void Store(IStorage storage)
    {
        var previous = Storage;
        storage.Store(new StorageCharData(Text));
        Storage = storage;
        Title = storage.Title;
        _storedText = Text;
        if (!ReferenceEquals(previous, storage))
            StorageSet?.Invoke(this, new CodeStorageSetEventArgs(previous));
    }

    /// <summary>
    /// Writes the text to the code's stage copy (&lt;root&gt;/stage/&lt;id&gt;/&lt;title&gt;).
    /// </summary>
    public void Stage()
    {
        StageStorage ??= Rhino.Runtime.Code.Storage.StageStorage.Of(Id, Storage?.Title ?? Title);
        StageStorage.Store(new StorageCharData(Text));
        _stagedText = Text;
    }

    /// <summary>
    /// Detaches the code from its storage; the text stays.
    /// </summary>
    public void Unstore()
    {
        var previous = Storage;
        if (previous is null)
            return;
        Storage = null;
        _storedText = null;
        StorageSet?.Invoke(this, new CodeStorageSetEventArgs(previous));
    }

    /// <summary>
    /// Sets the text to an earlier state of the storage.
    /// </summary>
    public void Restore(StorageState state)
    {
        if (state?.Data is null)
            throw new ArgumentNullException(nameof(state));
        Text.Set(state.Data.GetCharacters());
    }
}
