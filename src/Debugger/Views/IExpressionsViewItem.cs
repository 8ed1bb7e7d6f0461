/*
 * Tree item for a debug expression result whose children are items of the same kind. Expand opens
 * the item.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Execution.Debugging;
using RhinoCodeEditor.Controls;

namespace RhinoCodeEditor.Debugger.Views;

internal interface IExpressionsViewItem<TResult> : IExpandable<IExpressionsViewItem<TResult>>, ITreeGridItem
    where TResult : IDebugExpressionResult
{
    void Expand();
}
