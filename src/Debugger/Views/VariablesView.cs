/*
 * VariableItem is one row, for a frame variable or a watch expression. Its children come from
 * TryCreateItem, and rows are matched to saved expand states by their expression text.
 * VariablesView rebuilds all rows from the frame on each Refresh, marking values whose text
 * differs from the previous frame. When the private scope is included, private variables are
 * grouped under one extra node.
 */
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;

using RhinoCodeEditor.Controls;

namespace RhinoCodeEditor.Debugger.Views
{
    /// <summary>
    /// A row for a variable, or for the value of a watch expression.
    /// </summary>
    internal sealed class VariableItem : ExpressionsViewItem<ExecVariable>
    {
        public VariableItem(string expression, ExecVariable variable, bool isModified)
            : base(variable, isModified, true)
        {
            SetExpressionString(expression);
            SetValueAndType(variable);
        }

        /// <summary>
        /// A watch expression that gives no value.
        /// </summary>
        public VariableItem(string expression) : base()
        {
            SetExpressionString(expression);
            SetError();
        }

        public string Expression => GetExpressionString();

        /// <summary>
        /// Rows are matched by expression text, so a rebuilt row, though a new object, keeps the
        /// expanded state of the row it replaces.
        /// </summary>
        public override bool IsSameExpandable(IExpandable<IExpressionsViewItem<ExecVariable>> other) =>
            other is VariableItem item && item.Expression == Expression;

        protected override bool IsPrivate(IDebugExpressionResult result) => result is ExecVariable { IsPrivate: true };

        protected override bool TryCreateItem(IDebugExpressionResult result, out ExpressionsViewItem<ExecVariable> item)
        {
            // Child rows are named by the variable's id name and are never marked modified.
            item = result is ExecVariable variable ? new VariableItem(variable.Id.Name, variable, false) : null;
            return item is not null;
        }
    }

    /// <summary>
    /// The variables of the frame the debugger stopped in. A value that changed since the previous
    /// frame is marked modified.
    /// </summary>
    internal sealed class VariablesView : ExpressionView<ExecVariable, VariableItem>
    {
        protected override void Refresh(Rhino.Runtime.Code.Code code, ExecFrame frame, ExecFrame fromFrame)
        {
            var states = m_root.GetExpandStates();
            // GroupBy keeps the first value per name, so a duplicate variable name cannot make
            // ToDictionary throw on a repeated key.
            var previous = (fromFrame ?? ExecFrame.Empty).Variables
                .GroupBy(v => v.Id.Name)
                .ToDictionary(g => g.Key, g => g.First().GetValueRepr());

            m_root.Children.Clear();
            // Without IncludePrivateScope this stays null, and the null-conditional add below
            // silently drops private variables.
            var privateScope = IncludePrivateScope ? ExpressionViewItem.CreatePrivateScope(null) : null;
            foreach (var variable in (frame ?? ExecFrame.Empty).Variables)
            {
                // A name missing from the previous frame is never modified. If "n" had text "3"
                // before and "4" now, it is marked modified.
                var modified = previous.TryGetValue(variable.Id.Name, out var repr) && repr != variable.GetValueRepr();
                var item = new VariableItem(variable.Id.Name, variable, modified) { IncludePrivateScope = IncludePrivateScope };
                if (!variable.IsPrivate)
                    m_root.Children.Add(item);
                else
                    privateScope?.Children.Add(item);
            }
            // The private group is added last, and only when it has at least one variable.
            if (privateScope?.Children.Count > 0)
                m_root.Children.Add(privateScope);

            ReloadData();
            SetExpandStatesAsync(states, m_root);
        }
    }
}
