using Rhino.Runtime.Code.Text;

namespace RhinoCodeEditor.Editor;

/// <summary>
/// The explorer's search: a plain term that filters the listed scripts by name.
/// </summary>
internal sealed class ExplorerTrayCriteria : TextSearchCriteria
{
    private ExplorerTrayCriteria() : base(string.Empty, false)
    { }

    private ExplorerTrayCriteria(string searchTerm) : base(searchTerm, false)
    { }

    /// <summary>
    /// Gets criteria defining no search.
    /// </summary>
    public static new ExplorerTrayCriteria None { get; } = new ExplorerTrayCriteria();

    public bool TryWithNoSearch(out ExplorerTrayCriteria criteria) => TryWithSearch(string.Empty, out criteria);

    /// <summary>
    /// A null term gives false and null criteria.
    /// </summary>
    public bool TryWithSearch(string searchTerm, out ExplorerTrayCriteria criteria)
    {
        criteria = searchTerm is null ? null : new ExplorerTrayCriteria(searchTerm);
        return criteria is not null;
    }
}
