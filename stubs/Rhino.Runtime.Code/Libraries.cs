// Stand-in for the host's code runtime (Rhino.Runtime.Code): browsable libraries of codes.
using Rhino.Runtime.Code.Languages;

namespace Rhino.Runtime.Code;

/// <summary>
/// A library of codes rooted at a base URI.
/// </summary>
public interface ILibrary
{
    Uri Base { get; }
    LanguageSpec LanguageSpec { get; }
    IEnumerable<ILibraryPath> GetPaths();
    IEnumerable<ICode> GetCodes();
}

/// <summary>
/// A path (folder) inside a library.
/// </summary>
public interface ILibraryPath
{
    Uri Uri { get; }
}
