/*
 * The string list is the source of truth for the watch rows. Refresh rebuilds every row from it,
 * evaluating each expression in the current frame and comparing it with the previous frame. Adding
 * appends an empty entry and opens its name cell for editing. OnCellEdited writes the trimmed text
 * back by row index, drops empty entries, rebuilds, and raises ExpressionsChanged. Row order
 * matches list order, which the index lookup relies on.
 */
using Eto.Forms;

using Rhino.Runtime.Code.Execution;

namespace RhinoCodeEditor.Debugger.Views
{
    /// <summary>
    /// The watch expressions and their values in the frame the debugger stopped in. A new
    /// expression is typed in its name cell; the expressions are told through ExpressionsChanged.
    /// </summary>
    internal sealed class VariableWatchView : ExpressionView<ExecVariable, VariableItem>
    {
        private readonly List<string> _expressions = new();
        /// <summary>
        /// This keeps the code from the last Refresh, so adding, removing or editing an expression
        /// can rebuild the rows without the caller supplying it.
        /// </summary>
        private Rhino.Runtime.Code.Code _code;

        public event VariableWatchViewExpressionsChanged ExpressionsChanged;

        public IEnumerable<string> GetExpressions() => _expressions.ToArray();

        /// <summary>
        /// Adds an empty expression row and starts editing its name.
        /// </summary>
        public void AddWatchExpression()
        {
            _expressions.Add(string.Empty);
            Refresh(_code, m_currentFrame, m_previousFrame);
            m_expressions.Editable = true;
            // The new row is the last child, and column 0 is its name cell.
            BeginEdit(m_root.Children.Count - 1, 0);
        }

        public void RemoveExpressions()
        {
            if (_expressions.Count == 0)
                return;
            _expressions.Clear();
            Refresh(_code, m_currentFrame, m_previousFrame);
            ExpressionsChanged?.Invoke();
        }

        protected override void OnCellEdited(GridViewCellEventArgs e)
        {
            base.OnCellEdited(e);
            // Only AddWatchExpression turns editing on here, so the grid is locked again after
            // each edit.
            m_expressions.Editable = false;

            var index = m_root.Children.IndexOf(e.Item as ITreeGridItem);
            if (index < 0 || index >= _expressions.Count || e.Item is not VariableItem item)
                return;

            _expressions[index] = item.Expression.Trim();
            // An expression edited down to nothing or whitespace becomes empty after the trim and
            // is removed here rather than kept as a blank row.
            _expressions.RemoveAll(string.IsNullOrEmpty);
            Refresh(_code, m_currentFrame, m_previousFrame);
            ExpressionsChanged?.Invoke();
        }

        protected override void Refresh(Rhino.Runtime.Code.Code code, ExecFrame frame, ExecFrame fromFrame)
        {
            _code = code;
            var states = m_root.GetExpandStates();
            frame ??= ExecFrame.Empty;

            m_root.Children.Clear();
            foreach (var expression in _expressions)
            {
                // An empty expression is not evaluated and becomes an error row.
                var value = string.IsNullOrEmpty(expression) ? null : frame.Evaluate(expression);
                var previous = fromFrame?.Evaluate(expression)?.GetValueRepr();
                // A row is marked modified only when the previous frame also gave a value and its
                // text differs, so "x" going from 1 to 2 is marked but a newly defined "x" is not.
                m_root.Children.Add(value is null
                    ? new VariableItem(expression)
                    : new VariableItem(expression, value, previous is not null && previous != value.GetValueRepr()) { IncludePrivateScope = IncludePrivateScope });
            }

            ReloadData();
            SetExpandStatesAsync(states, m_root);
        }
    }
}
