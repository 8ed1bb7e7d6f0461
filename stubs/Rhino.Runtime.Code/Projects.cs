// Stand-in for the host's code runtime (Rhino.Runtime.Code.Projects): code projects.
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Projects;

/// <summary>
/// A code project: a library of codes stored in one storage.
/// </summary>
public interface IProject : ILibrary
{
    Guid Id { get; }
    IStorage Storage { get; }
    bool HasStorage { get; }
}

/// <summary>
/// A folder of a project.
/// </summary>
public class ProjectPath : ILibraryPath
{
    public ProjectPath(Uri uri) => Uri = uri;

    public Uri Uri { get; }
}
