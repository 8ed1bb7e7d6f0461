/*
 * Tree-grid item that lists child items of its own type and tells whether another item stands for
 * the same node.
 */
using Eto.Forms;

namespace RhinoCodeEditor.Controls;

internal interface IExpandable<TExpandable> : ITreeGridItem where TExpandable : IExpandable<TExpandable>
{
    IEnumerable<TExpandable> Expandables { get; }

    bool IsSameExpandable(IExpandable<TExpandable> other);
}
