/*
 * Editor-side record of an open project, holding its last storage status and read-only flag.
 */
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;

namespace RhinoCodeEditor.Editor;

internal interface IStateProject
{
    IProject? Project { get; }

    StorageStatus LastStoredStatus { get; }

    bool ReadOnly { get; }
}
