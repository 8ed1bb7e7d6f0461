/*
 * Base tree grid for debugger expression panels, with Name, Value and Type columns bound to slots
 * 0 to 3 of each item's Values array, the icon and name sharing the first column. Debugger
 * callbacks keep a current and a previous frame and pass both to the abstract Refresh, which a
 * subclass implements to fill the tree. After a refresh FixWidths spreads the free width over the
 * flexible columns right of the Name column, and a column the user resizes stops flexing.
 * Right-clicking an item opens a menu that copies its value, and stopping the debugger freezes
 * every item.
 */
namespace RhinoCodeEditor.Debugger.Views
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Eto.Forms;
    using Rhino;
    using Rhino.UI;
    using Rhino.Runtime.Code;
    using Rhino.Runtime.Code.Execution;
    using Rhino.Runtime.Code.Execution.Debugging;
    using RhinoCodeEditor.Controls;

    internal abstract class ExpressionView<TResult, TItem> 
        : DebuggerItemView<TItem, ExpressionView<TResult, TItem>.ViewRootItem>, IExpressionView 
        where TResult : IDebugExpressionResult
        where TItem : ExpressionsViewItem<TResult>
    {
        /// <summary>
        /// Invisible root of the tree; its expandables are only the children that implement the
        /// item interface, so plain placeholder rows are skipped.
        /// </summary>
        public sealed class ViewRootItem : TreeGridItem, IExpressionsViewItem<TResult>
        {
            public TResult Result { get; }

            public IEnumerable<IExpressionsViewItem<TResult>> Expandables
                => Children.OfType<IExpressionsViewItem<TResult>> (  );

            public void Expand() => Expanded = true;

            public ExpressionsViewItemExpandStates GetExpandStates()
            {
                var states = new ExpressionsViewItemExpandStates ();

                GetStates(states, this);

                return states;
            }

            public Boolean IsSameExpandable(IExpandable<IExpressionsViewItem<TResult>> other)
            {
                return false; // Always update Expandables
            }

            /// <summary>
            /// Depth-first walk that records each item's Expanded flag and then its descendants; an
            /// item already in the dictionary, as judged by the comparer, is neither recorded again
            /// nor descended into.
            /// </summary>
            private void GetStates(
                ExpressionsViewItemExpandStates states,
                IExpressionsViewItem<TResult> item)
            {
                foreach (var child in item.Expandables)
                {
                    if(!states.ContainsKey(child))
                    {
                        states.Add(child, child.Expanded);
                        GetStates(states, child);
                    }
                }
            }
        }

        public class ExpressionsViewItemExpandStates : ExpandStates<IExpressionsViewItem<TResult>>
        {
            private sealed class ExpressionsViewItemComparer
                : ExpandableComparer
            {
                /// <summary>
                /// Hashing uses the item object's own hash code, while equality comes from the base
                /// comparer.
                /// </summary>
                public override Int32 GetHashCode(IExpressionsViewItem<TResult> obj)
                {
                    return obj.GetHashCode();
                }
            }


            public ExpressionsViewItemExpandStates() : base(new ExpressionsViewItemComparer ()) { }
        }

        protected class ExpressionsViewColumn : GridColumn
        {
            /// <summary>
            /// When false, FixWidths no longer resizes this column; it is cleared once the user
            /// changes the column's width.
            /// </summary>
            public Boolean CanFlex { get; set; } = true;


            public ExpressionsViewColumn() : base()
            {
                Editable = false;
                AutoSize = false;
                Sortable = false;
            }

        }

        protected readonly ExpressionsViewColumn m_expressions;

        protected readonly ExpressionsViewColumn m_resultValues;

        protected readonly ExpressionsViewColumn m_resultTypes;

        protected ExecFrame m_currentFrame = ExecFrame.Empty;

        protected ExecFrame m_previousFrame;

        protected readonly ContextMenu m_contextMenu;

        private readonly ButtonMenuItem _copyValueItem;

        private Boolean _widthLocked = false;


        public Boolean IncludePrivateScope { get; private set; }

        public Boolean HasSelectedExpression => SelectedItem is TItem;


        public ExpressionView() : base()
        {

            // Columns v_______v

            m_expressions = new()
            {
                HeaderText = Localization.LocalizeString(@"Name", 158),
                DataCell = new ImageTextCell(0, 1)
                {
                    TextAlignment = TextAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Center,
                },
                MinWidth = 100
            };

            m_resultValues = new()
            {
                HeaderText = Localization.LocalizeString(@"Value", 159),
                DataCell = new TextBoxCell(2)
                {
                    TextAlignment = TextAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Center,
                },
                MinWidth = 50
            };

            m_resultTypes = new()
            {
                HeaderText = Localization.LocalizeString(@"Type", 497),
                DataCell = new TextBoxCell(3)
                {
                    TextAlignment = TextAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Center,
                },
                MinWidth = 50
            };

            m_previousFrame = ExecFrame.Empty;

            m_contextMenu = new ( );
            _copyValueItem = new ButtonMenuItem()
            {
                Text = Localization.LocalizeString(@"Copy Value", 498)
            };


            // Setup  v_____v

            ShowHeader = true;
            GridLines = GridLines.Horizontal;
            Columns.Add(m_expressions);
            Columns.Add(m_resultValues);
            Columns.Add(m_resultTypes);
            m_contextMenu.Items.Add(_copyValueItem);
            _copyValueItem.Click += OnCopySelectedValue;
        }


        /// <summary>
        /// Only the private-scope flag changes; the tree is rebuilt for the frames already held.
        /// </summary>
        public virtual void View(Code code, Boolean includePrivateScope)
        {
            IncludePrivateScope = includePrivateScope;
            Refresh(code, m_currentFrame, m_previousFrame);
        }

        /// <summary>
        /// Unlike OnDebugUpdated, this leaves the previous frame as it was, so Refresh receives the
        /// same fromFrame as before.
        /// </summary>
        public virtual void ViewFrame(Code code, IDebugControls controls, ExecFrame frame)
        {
            Refresh(code, frame, m_previousFrame);
            m_currentFrame = frame;
            FixWidths();
        }

        public void ToggleExpanded(Boolean expanded)
        {
            // Only top-level items change; deeper items keep their own Expanded flags.
            foreach (var child in m_root.Children)
            {
                child.Expanded = expanded;
            }

            ReloadData();
            FixWidths();
        }


        public override void View(Code code, IDebugControls controls)
        {
            // Results with no runs (reset) leave no frame to show.
            if (controls.Results.GetRunCount() == 0)
                m_currentFrame = m_previousFrame = ExecFrame.Empty;
            Refresh(code, m_currentFrame, m_previousFrame);
        }

        public override void OnDebugUpdated(Code code, IDebugControls controls)
        {
            // Rotating the frames before Refresh hands it the frame shown up to now as fromFrame
            // and the thread's new frame as the one to display.
            m_previousFrame = m_currentFrame;
            var current = controls.Results.CurrentThread.CurrentFrame;
            Refresh(code, current, m_previousFrame);
            m_currentFrame = current;
            FixWidths();
        }

        public override void OnDebugStopped(Code code, IDebugControls controls)
        {
            // Freezing gives every item the unset marker and drops its children, so values from
            // the stopped run stay visible but can no longer be expanded.
            m_previousFrame = ExecFrame.Empty;
            FreezeItemsRecursive(m_root);
            ReloadData();
        }


        /// <summary>
        /// Reapplies states captured earlier: each child recorded as expanded is expanded, then its
        /// own children are visited, so rows created by that expansion are restored too. The
        /// children are copied to an array before the loop, so the loop does not depend on the live
        /// collection.
        /// </summary>
        protected void SetExpandStatesAsync(
            ExpressionsViewItemExpandStates states,
            IExpressionsViewItem<TResult> item)
        {
            foreach (var child in item.Expandables.ToArray ( ))
            {
                if (states.TryGetValue(child, out var expanded) && expanded)
                {
                    child.Expand();
                }

                SetExpandStatesAsync(states, child);
            }
        }


        protected override void FixWidths()
        {
            // Starting at index 0 leaves the Name column at its width and lets only the Value and
            // Type columns flex.
            FixWidths(0);
        }

        #region EtoForms.GridView

        protected override void OnColumnWidthChanged(GridColumnEventArgs e)
        {
            base.OnColumnWidthChanged(e);
            // FixWidths sets widths itself and so raises this event; the lock stops those changes
            // being taken for a user resize.
            if (_widthLocked) return;

            var column = (ExpressionsViewColumn)e.Column;

            // The resized column keeps its new width and only columns to its right absorb the
            // difference.
            column.CanFlex = false;
            FixWidths(Columns.IndexOf(column));
        }

        protected override void OnExpanded(TreeGridViewItemEventArgs e)
        {
            base.OnExpanded(e);

            // Expanding replaces the placeholder child with rows built from the result, and the
            // row is reloaded to show them.
            if (e.Item is TItem item && item.CanExpand)
            {
                item.Expand();
                ReloadItem(item);
                FixWidths(0);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            // Alternate is the secondary mouse button; the item under it is selected so the copy
            // action reads that item.
            if (e.Buttons.HasFlag(MouseButtons.Alternate))
            {
                if (GetCellAt(e.Location)?.Item is TItem item)
                {
                    SelectedItem = item;
                    m_contextMenu.Show();
                }
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            var cell = GetCellAt(e.Location);

            if (cell is not null)
            {
                var item = cell.Item as TItem;

                // Only errored items set the tooltip, to their error description.
                if (item?.IsErrored == true)
                {
                    ToolTip = item.Description;
                }
            }
        }

        #endregion

        #region Private

        private void FixWidths(Int32 fromIndex)
        {
            _widthLocked = true;

            var currentWidth = Width - 35;
            currentWidth = currentWidth > 0 ? currentWidth : 0;

            if (currentWidth > 0)
            {
                var totalWidth = Columns.Sum(c => c.Width);
                // Example: a grid width of 435 gives 400 usable; columns of 100, 50 and 50 leave
                // 200, so with fromIndex 0 the Value column grows to 250 and the loop stops. A
                // negative remainder shrinks columns instead.
                var remainingWidth = currentWidth - totalWidth;

                foreach (ExpressionsViewColumn column in Columns.Skip(fromIndex + 1).OfType<ExpressionsViewColumn>().Where(c => c.CanFlex))
                {
                    if (remainingWidth == 0) break;

                    var oldWidth = column.Width;

                    column.Width += remainingWidth;

                    // Subtracting the change actually applied, not the one requested, passes any
                    // part a column did not take on to the next flexible column.
                    remainingWidth -= column.Width - oldWidth;
                }
            }

            _widthLocked = false;
        }

        /// <summary>
        /// Only rows of type TItem are frozen, but the walk goes through every child, including the
        /// root and scope rows.
        /// </summary>
        private void FreezeItemsRecursive(TreeGridItem item)
        {
            (item as TItem)?.Freeze();

            foreach (var child in item.Children.OfType<TreeGridItem> ( ))
            {
                FreezeItemsRecursive(child);
            }
        }

        private void OnCopySelectedValue(Object sender, EventArgs e)
        {
            if (SelectedItem is TItem item)
            {
                // Copies the value text stored in the row's Value cell, not a fresh representation
                // from the debugger.
                Clipboard.Instance.Text = item.GetValueRepr();
            }
        }

        protected override void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                _copyValueItem.Click -= OnCopySelectedValue;
            }

            base.Dispose(disposing);
        }

        #endregion

        #region IExpressionView

        /// <summary>
        /// Explicit implementation that forwards subscriptions to the grid's own SelectionChanged
        /// event.
        /// </summary>
        event EventHandler<EventArgs> IDebuggerView.SelectionChanged
        {
            add => base.SelectionChanged += value;
            remove => base.SelectionChanged -= value;
        }

        #endregion

        #region DebuggerView<TItem>

        /// <summary>
        /// Implemented by each view to rebuild the tree for frame, with fromFrame being the frame
        /// shown before it, or Empty.
        /// </summary>
        protected abstract void Refresh(Code code, ExecFrame frame, ExecFrame fromFrame);

        #endregion
    }
}
