/*
 * Editor-side record of one open code, holding its last storage status, read-only and locked
 * flags, and the contexts it has locked.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Storage;

namespace RhinoCodeEditor.Editor;

internal interface IStateCode
{
    Code? Code { get; }

    StorageStatus LastStoredStatus { get; }

    bool ReadOnly { get; }

    bool Locked { get; }

    ContextIdentityGroup LockedContexts { get; }
}
