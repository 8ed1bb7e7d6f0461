// Stand-in for the host's code runtime (Rhino.Runtime.Code.CodeText): directives read from and
// written to the header of a script.
//
// The header is the run of blank and comment lines at the top of a script; the comment mark is
// the language's ("#" for Python, "//" for C#). Directive lines, one a line:
//   # r: <package>[==<version>]     a package the script needs (C#: also an assembly path, *.dll)
//   # async: true|false             run the script asynchronously
//   # platform: <name>              the platform the script runs on
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Platform;

namespace Rhino.Runtime.Code;

public partial class CodeText
{
    private string CommentMark => (_code.Language as ScriptLanguage)?.CommentMark ?? "#";

    /// <summary>
    /// The header's directives: (name, value) in order.
    /// </summary>
    internal IEnumerable<(string Name, string Value)> GetDirectives()
    {
        var mark = CommentMark;
        foreach (var raw in _text.Split('\n'))
        {
            var line = raw.Trim();
            if (line.Length == 0)
                continue;
            if (!line.StartsWith(mark, StringComparison.Ordinal))
                yield break;
            var body = line[mark.Length..].Trim();
            var colon = body.IndexOf(':');
            if (colon > 0 && body[..colon].Trim() is var name && name.All(char.IsLetter))
                yield return (name.ToLowerInvariant(), body[(colon + 1)..].Trim());
        }
    }

    /// <summary>
    /// The package specs of the header ("r:" lines).
    /// </summary>
    internal IEnumerable<PackageSpec> GetPackageSpecs() =>
        GetDirectives().Where(d => d.Name == "r").Select(d => PackageSpec.Parse(d.Value)).Where(s => s is not null).ToArray();

    public ExecSpecs GetExecSpecs() => new(GetDirectives().ToArray());

    /// <summary>
    /// Writes the specs into the header as "r:" lines; a spec replaces the line of the same package.
    /// </summary>
    public void SetPackageSpecs(IEnumerable<PackageSpec> specs)
    {
        var mark = CommentMark;
        var lines = _text.Split('\n').ToList();
        bool IsSpecLine(string line, out PackageSpec spec)
        {
            spec = null;
            var t = line.Trim();
            if (!t.StartsWith(mark, StringComparison.Ordinal))
                return false;
            t = t[mark.Length..].Trim();
            if (!t.StartsWith("r:", StringComparison.OrdinalIgnoreCase))
                return false;
            spec = PackageSpec.Parse(t[2..]);
            return spec is not null;
        }
        // The header ends at the first line that is neither blank nor a comment.
        var headerEnd = lines.FindIndex(l => l.Trim().Length > 0 && !l.Trim().StartsWith(mark, StringComparison.Ordinal));
        if (headerEnd < 0)
            headerEnd = lines.Count;
        foreach (var spec in specs)
        {
            var line = $"{mark} r: {spec}";
            var existing = lines.Take(headerEnd).ToList().FindIndex(l => IsSpecLine(l, out var s) && string.Equals(s.Id, spec.Id, StringComparison.OrdinalIgnoreCase));
            if (existing >= 0)
            {
                lines[existing] = line;
                continue;
            }
            var lastSpec = lines.Take(headerEnd).ToList().FindLastIndex(l => IsSpecLine(l, out _));
            // After the other specs, else after a first language line ("#! python3", "// #! csharp"), else at the top.
            var first = lines[0].TrimStart();
            var languageLine = first.StartsWith("#!", StringComparison.Ordinal) || first.StartsWith(mark, StringComparison.Ordinal) && first[mark.Length..].TrimStart().StartsWith("#!", StringComparison.Ordinal);
            var at = lastSpec >= 0 ? lastSpec + 1 : languageLine ? 1 : 0;
            lines.Insert(at, line);
            headerEnd++;
        }
        Set(string.Join("\n", lines));
    }
}

/// <summary>
/// How a script asks to be run, from its header.
/// </summary>
public class ExecSpecs
{
    private readonly (string Name, string Value)[] _directives;

    internal ExecSpecs((string Name, string Value)[] directives) => _directives = directives;

    private string Last(string name) => _directives.LastOrDefault(d => d.Name == name).Value;

    public bool GetAsyncOrDefault() => GetAsyncOrDefault(false);

    public bool GetAsyncOrDefault(bool defaultValue) => bool.TryParse(Last("async"), out var value) ? value : defaultValue;

    public PlatformSpec GetPlatformSpecOrDefault(PlatformSpec defaultSpec) => Last("platform") is { Length: > 0 } name ? new PlatformSpec(name) : defaultSpec;
}
