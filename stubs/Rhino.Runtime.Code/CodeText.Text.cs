// Stand-in for the host's code runtime (Rhino.Runtime.Code): a code text's search, replace and
// references. Replacing goes through Set, so the code's change events fire.
using System.Text;
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code;

public partial class CodeText
{
    private CodeTextReferences _references;

    public CodeTextReferences References => _references ??= new CodeTextReferences();

    public IEnumerable<TextSearchMatch> Search(TextSearchCriteria criteria) =>
        criteria is null ? Enumerable.Empty<TextSearchMatch>() : TextSearchMatch.Find(_text, criteria).Select(f => f.Match).ToList();

    /// <summary>
    /// Replaces the first match at or after the position.
    /// </summary>
    public bool ReplaceFirst(TextPosition position, TextSearchReplaceCriteria criteria) => ReplaceFirst(position, criteria, out _);

    public bool ReplaceFirst(TextSearchReplaceCriteria criteria, out TextSearchMatch match) => ReplaceFirst(null, criteria, out match);

    public bool ReplaceFirst(TextPosition position, TextSearchReplaceCriteria criteria, out TextSearchMatch match)
    {
        match = null;
        if (criteria is null || IsReadOnly)
            return false;
        var text = _text;
        foreach (var (found, regexMatch) in TextSearchMatch.Find(text, criteria))
        {
            if (position is not null && found.Position < position)
                continue;
            match = found;
            Set(text[..found.Index] + criteria.Replacement(regexMatch) + text[(found.Index + found.Text.Length)..]);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Replaces every match; <paramref name="matches"/> are the replaced matches as found in the
    /// text before.
    /// </summary>
    public bool ReplaceAny(TextSearchReplaceCriteria criteria, out IEnumerable<TextSearchMatch> matches)
    {
        var replaced = new List<TextSearchMatch>();
        matches = replaced;
        if (criteria is null || IsReadOnly)
            return false;
        var text = _text;
        var result = new StringBuilder();
        var last = 0;
        foreach (var (found, regexMatch) in TextSearchMatch.Find(text, criteria))
        {
            result.Append(text, last, found.Index - last).Append(criteria.Replacement(regexMatch));
            last = found.Index + found.Text.Length;
            replaced.Add(found);
        }
        if (replaced.Count == 0)
            return false;
        Set(result.Append(text, last, text.Length - last).ToString());
        return true;
    }
}
