namespace RhinoCodeEditor.Editor;

/// <summary>
/// Flags correspond to the StateScope bits from ProjectChange to ProjectReadOnlyChange.
/// </summary>
internal interface IStateProjectChange
{
    /// <summary>
    /// The internal context the change occured on as reported by the system.
    /// </summary>
    Guid Id { get; }

    bool ProjectChanged { get; }
    bool ProjectLibrariesChanged { get; }
    bool ProjectResourcesChanged { get; }
    bool ProjectStorageChanged { get; }
    bool ProjectReadOnlyChange { get; }

    bool AnyChanges();
}
