// Stand-in for the host's code runtime (Rhino.Runtime.Code.Editing): edit contexts' events and
// validated fields, and the help libraries of the editor.
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Editing;

public delegate void ValidatedContextHandler(IValidatedContext context);

/// <summary>
/// A field whose content is validated.
/// </summary>
public interface IValidatedContext
{
    Result Result { get; }
    event ValidatedContextHandler Edited;
}

public delegate void EditContextHandler<TArgs>(TArgs args);

public class EditorContextMenuEventArgs : EventArgs
{
    public EditorContextMenuEventArgs(TextRange range, int x, int y)
    {
        Range = range;
        X = x;
        Y = y;
    }

    public TextRange Range { get; }
    public int X { get; }
    public int Y { get; }
}

public class EditorContextOpenCodeArgs : EventArgs
{
    public EditorContextOpenCodeArgs(Template template) => Template = template;

    public Template Template { get; }
}

/// <summary>
/// A help library: a tree of paths and entries.
/// </summary>
public class EditorLibrary : ILibrary
{
    public EditorLibrary(string name, Uri baseUri, LanguageSpec spec)
    {
        Name = name;
        Base = baseUri;
        LanguageSpec = spec;
    }

    public string Name { get; }
    public Uri Base { get; }
    public LanguageSpec LanguageSpec { get; }
    public List<EditorLibraryPath> Paths { get; } = new();

    public IEnumerable<ILibraryPath> GetPaths() => Paths;
    public IEnumerable<ICode> GetCodes() => Paths.SelectMany(p => p.Entries);
}

public class EditorLibraryPath : ILibraryPath
{
    public EditorLibraryPath(Uri uri) => Uri = uri;

    public Uri Uri { get; }
    public List<EditorLibraryEntry> Entries { get; } = new();
}

/// <summary>
/// A help entry: a titled text (its documentation or example).
/// </summary>
public class EditorLibraryEntry : SourceCode
{
    public EditorLibraryEntry(LanguageSpec spec, string title, string text) : base(spec, title, text)
    {
    }
}
