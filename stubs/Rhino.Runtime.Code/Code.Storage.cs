// Stand-in for the host's code runtime (Rhino.Runtime.Code.Code): a code's storage binding.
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

    public Code(Languages.ILanguage language, Guid id, IStorage storage) : this(language, id, string.Empty)
    {
        Storage = storage;
        Title = storage.Title;
        Text.Set(storage.Load().Data.GetCharacters());
        _storedText = Text;
        _stagedText = Text;
    }

    public Uri Uri => Storage?.Uri;

    public bool HasStorage => Storage is not null;
    public IStorage Storage { get; private set; }
    public IStorage StageStorage { get; private set; }

    public StorageStatus StoredStatus => Storage is null
        ? (Text.ToString().Length == 0 ? StorageStatus.Unset : StorageStatus.Unsaved)
        : (_storedText == Text ? StorageStatus.Saved : StorageStatus.Dirty);

    public StageStatus StoredStageStatus => StageStorage is null || _stagedText != Text
        ? StageStatus.Unstaged
        : StageStatus.Staged;

    public event CodeEventHandler<CodeStorageSetEventArgs> StorageSet;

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
}
