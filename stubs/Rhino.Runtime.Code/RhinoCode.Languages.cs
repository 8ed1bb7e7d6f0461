// Stand-in for the host's code runtime (Rhino.Runtime.Code.RhinoCode): the language registry,
// codes created from text or files, and the loading of the languages at start.
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code;

public static partial class RhinoCode
{
    /// <summary>
    /// Python 3, IronPython 2, C# and Markdown; they are listed from the start and load at
    /// <see cref="Start"/>.
    /// </summary>
    public static LanguageRegistry Languages { get; } = CreateLanguages();

    private static LanguageRegistry CreateLanguages()
    {
        var registry = new LanguageRegistry();
        registry.Register(PythonLanguage.CreatePython3());
        registry.Register(PythonLanguage.CreateIronPython2());
        registry.Register(new CSharpLanguage());
        registry.Register(new MarkdownLanguage());
        return registry;
    }

    /// <summary>
    /// Loads every language on a worker thread; each reports its progress through its status.
    /// </summary>
    static partial void StartLanguages()
    {
        foreach (var language in Languages.OfType<ScriptLanguage>())
            Task.Run(language.Start);
    }

    /// <summary>
    /// A new code of the script text; its language is the one its first line names ("#! python3",
    /// "#! python2", "// #! csharp", "#! markdown" ...), else C# for text that reads as C#, else
    /// Python 3. Null when no such language is registered.
    /// </summary>
    public static Code CreateCode(string text)
    {
        text ??= string.Empty;
        var language = Languages.QueryLatest(DetectSpec(text) ?? (LooksLikeCSharp(text) ? LanguageSpec.CSharp : LanguageSpec.Python3));
        return language?.CreateCode(Guid.NewGuid(), text);
    }

    /// <summary>
    /// The code stored at the URI (a local file); its language is the one its first line names,
    /// else the one of its file extension. Null when no language takes it; a local file that is not
    /// there throws.
    /// </summary>
    public static Code CreateCode(Uri uri)
    {
        if (uri is { IsAbsoluteUri: true, IsFile: true } && !File.Exists(uri.LocalPath))
            throw new FileNotFoundException("Code file not found", uri.LocalPath);
        return TryCreateCodeOf(uri);
    }

    internal static Code TryCreateCodeOf(Uri uri)
    {
        if (uri is null || !uri.IsAbsoluteUri || !uri.IsFile || !File.Exists(uri.LocalPath))
            return null;
        var storage = uri.GetStorage();
        var spec = DetectSpec(storage.Load().Data.GetCharacters());
        var language = (spec is null ? null : Languages.QueryLatest(spec))
                       ?? Languages.WhereExtension(Path.GetExtension(uri.LocalPath)).OrderByDescending(l => l.Id.Version).FirstOrDefault();
        return language?.CreateCode(Guid.NewGuid(), storage);
    }

    /// <summary>
    /// The language a "#!" first line names: "python3", "python2", "ironpython2", "csharp",
    /// "markdown", or a spec such as "python@3".
    /// </summary>
    private static LanguageSpec DetectSpec(string text)
    {
        var first = text.TrimStart().Split('\n')[0].Trim();
        if (first.StartsWith("//", StringComparison.Ordinal))
            first = first[2..].Trim();
        if (!first.StartsWith("#!", StringComparison.Ordinal))
            return null;
        var name = first[2..].Trim().ToLowerInvariant();
        if (name.Contains('@'))
            return new LanguageSpec(name);
        var digits = name.Length - name.Reverse().TakeWhile(char.IsDigit).Count();
        var id = name[..digits];
        if (id.Length == 0 || !id.All(char.IsLetter))
            return null;
        return digits < name.Length ? new LanguageSpec($"{id}@{name[digits..]}") : new LanguageSpec(id);
    }

    private static bool LooksLikeCSharp(string text) =>
        text.Split('\n').Select(l => l.Trim()).Any(l => l.StartsWith("using System", StringComparison.Ordinal) || l.StartsWith("Console.", StringComparison.Ordinal) || l.EndsWith(';'));
}
