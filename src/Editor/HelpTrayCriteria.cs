using System.Text.RegularExpressions;

using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Text;

namespace RhinoCodeEditor.Editor;

/// <summary>
/// The help tray's search: a term or a regular expression, case sensitivity and whole words, on
/// the pattern of <see cref="SearchTrayCriteria"/>.
/// </summary>
internal sealed class HelpTrayCriteria : TextSearchCriteria
{
    private const string REGEX_WORD_BOUNDARY = @"\b";

    private HelpTrayCriteria() : base(string.Empty, false)
    { }

    private HelpTrayCriteria(string searchTerm, bool isCaseSensitive, bool isWholeWord) : base(searchTerm, isCaseSensitive)
    {
        IsWholeWord = isWholeWord;
    }

    private HelpTrayCriteria(Regex regex, bool isCaseSensitive, bool isWholeWord) : base(regex, isCaseSensitive)
    {
        IsWholeWord = isWholeWord;
    }

    /// <summary>
    /// Gets criteria defining no search.
    /// </summary>
    public static new HelpTrayCriteria None { get; } = new HelpTrayCriteria();

    public bool IsWholeWord { get; }

    public bool TryWithNoSearch(out HelpTrayCriteria criteria) => TryWith(string.Empty, IsRegex, IsCaseSensitive, IsWholeWord, out criteria);

    public bool TryWithSearch(string searchTerm, out HelpTrayCriteria criteria) => TryWith(searchTerm, IsRegex, IsCaseSensitive, IsWholeWord, out criteria);

    public bool TryWithCaseSensitive(bool isCaseSensitive, out HelpTrayCriteria criteria) => TryWith(SearchTerm, IsRegex, isCaseSensitive, IsWholeWord, out criteria);

    public bool TryWithRegex(bool isRegex, out HelpTrayCriteria criteria) => TryWith(SearchTerm, isRegex, IsCaseSensitive, IsWholeWord, out criteria);

    public bool TryWithWholeWord(bool isWholeWord, out HelpTrayCriteria criteria) => TryWith(SearchTerm, IsRegex, IsCaseSensitive, isWholeWord, out criteria);

    /// <summary>
    /// In regex mode a term that is not a valid pattern gives false and null criteria.
    /// </summary>
    private static bool TryWith(string searchTerm, bool isRegex, bool isCaseSensitive, bool isWholeWord, out HelpTrayCriteria criteria)
    {
        criteria = null;
        if (searchTerm is null)
            return false;

        if (!isRegex)
            criteria = new HelpTrayCriteria(searchTerm, isCaseSensitive, isWholeWord);
        else if (searchTerm.TryToRegex(out var regex))
            criteria = new HelpTrayCriteria(regex, isCaseSensitive, isWholeWord);

        return criteria is not null;
    }

    /// <summary>
    /// A blank term filters nothing. Whole-word mode turns the term into a regex wrapped in word
    /// boundaries.
    /// </summary>
    public EditorLibraryFilter ToEditorLibraryFilter()
    {
        if (string.IsNullOrWhiteSpace(SearchTerm))
            return EditorLibraryFilter.AnyEntry;

        if (!IsWholeWord)
            return new EditorLibraryFilter(this);

        var pattern = REGEX_WORD_BOUNDARY + (IsRegex ? SearchTerm : Regex.Escape(SearchTerm)) + REGEX_WORD_BOUNDARY;
        return pattern.TryToRegex(out var regex)
            ? new EditorLibraryFilter(new TextSearchCriteria(regex, IsCaseSensitive))
            : EditorLibraryFilter.AnyEntry;
    }
}
