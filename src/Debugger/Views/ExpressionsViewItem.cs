/*
 * Tree row that wraps one debugger expression result and loads its children on demand.
 * Construction or SetResult adds a single blank placeholder child when the result can expand, so
 * the grid shows an expander; Expand replaces it with rows built by the subclass's TryCreateItem,
 * optionally grouping private members under a non-public row. Failures mark the row errored and
 * strip its children, and Freeze leaves a stopped row visible but inert. Icons come from the
 * active theme and are reloaded by UpdateTheme.
 */
namespace RhinoCodeEditor.Debugger.Views
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Eto.Drawing;
    using Eto.Forms;
    using Rhino;
    using Rhino.Runtime.Code.Execution;
    using Rhino.Runtime.Code.Execution.Debugging;
    using Rhino.Runtime.Code.Text;
    using RhinoCodeEditor.Controls;
    using RhinoCodeEditor.Themes;

    internal abstract class ExpressionsViewItem<TResult> 
        : ExpressionViewItem, IExpressionsViewItem<TResult>
        where TResult : IDebugExpressionResult
    {
        /// <summary>
        /// Initialised to default, which for a Boolean is false, so new items hide private members
        /// unless told otherwise.
        /// </summary>
        public static bool INCLUDE_PRIVATE_SCOPE_DEFAULT { get; } = default;

        protected Icon m_staticScopeMarker;

        protected Icon m_privateScopeMarker;

        protected Icon m_unsetMarker;

        protected Icon m_okMarker;

        protected Icon m_modifiedMarker;

        protected Icon m_errorMarker;

        /// <summary>
        /// Set after an expansion that produced results; a later empty expansion then keeps the
        /// existing children instead of turning into an error.
        /// </summary>
        protected Boolean m_hasExpandedCache;

        protected Boolean m_canExpand = true;

        protected Boolean m_isModified;

        protected Boolean m_canBeModified = true;

        protected TResult m_result;

        /// <summary>
        /// Needs both a result that can expand and an item whose flag has not been cleared by
        /// ClearExpandable.
        /// </summary>
        public Boolean CanExpand => (m_result?.CanExpand ?? false) && m_canExpand;

        public Boolean IsErrored { get; protected set; }

        public String Description { get; protected set; } = @"";

        public Boolean IncludePrivateScope { get; set; } = INCLUDE_PRIVATE_SCOPE_DEFAULT;


        protected ExpressionsViewItem() : base()
        {
            Expanded = false;
            Values = new Object[4];
            // Loads the marker icons before any result is assigned.
            UpdateTheme();
        }

        protected ExpressionsViewItem(TResult result, Boolean isModified, Boolean canBeModified) : this()
        {
            m_result = result;
            m_isModified = isModified;
            m_canBeModified = canBeModified;

            MakeExpandable();
        }

        public virtual void Expand()
        {
            // Nothing happens for a row that cannot expand, so an errored or frozen row ignores
            // expand requests.
            if (!CanExpand || m_result is null) return;

            try {
                var inner = m_result.Expand();

                if (inner.Any())
                {
                    Children.Clear();

                    ExpressionViewItem nonpublic = null;

                    // When private scope is off no non-public row exists, and the null-conditional
                    // add below drops private results entirely.
                    if (IncludePrivateScope)
                    {
                        nonpublic = CreatePrivateScope(m_privateScopeMarker);
                        Children.Add(nonpublic);
                    }

                    foreach (var result in inner)
                    {
                        if (TryCreateItem(result, out var item))
                        {
                            item.IncludePrivateScope = IncludePrivateScope;

                            if (IsPrivate(result))
                            {
                                nonpublic?.Children.Add(item);
                            }
                            else
                            {
                                Children.Add(item);
                            }
                        }
                    }

                    m_hasExpandedCache = true;
                    // With private scope on, the non-public row is always present, so the item
                    // stays expanded even if every result was filtered out.
                    Expanded = Children.Any();
                }
                else
                {
                    // An empty result after an earlier successful expansion keeps the old
                    // children; an empty result on the first try is treated as an error.
                    if (m_hasExpandedCache)
                    {
                        Expanded = Children.Any();
                    }
                    else
                    {
                        SetError();
                    }
                }

            }
            catch (Exception e)
            {
                // The exception message becomes the description shown as the row's tooltip.
                SetError(e.Message);
            }
        }

        public virtual void Collapse()
        {
            // Collapsing discards loaded children and puts the placeholder back when the row can
            // still expand, so reopening queries the result again.
            if (m_canExpand)
            {
                MakeExpandable();
            }
            else
            {
                ClearExpandable();
            }
        }

        public virtual void SetResult(TResult result, Boolean isModified)
        {
            m_result = result;
            m_isModified = isModified;

            MakeExpandable();
        }

        public virtual void SetError()
        {
            IsErrored = true;
            // Clears value and type and removes expandability; this overload leaves Description as
            // it was.
            SetIcon(m_errorMarker);
            SetValueAndType(String.Empty, String.Empty);
            ClearExpandable();
        }

        public virtual void SetError(String message)
        {
            Description = message;
            SetError();
        }

        public virtual void Freeze()
        {
            SetIcon(m_unsetMarker);
            ClearExpandable();
        }

        public override void UpdateTheme()
        {
            var theme = ThemeRegistry.ActiveTheme;

            if (theme.TryGetIcon(
                @"editor.expressions.unsetMarker",
                out var newIcon,
                IconStyle.Default,
                IconSize.Compact))
            {
                m_unsetMarker = newIcon;
            }

            if (theme.TryGetIcon(
                @"editor.expressions.okMarker",
                out newIcon,
                IconStyle.Default,
                IconSize.Compact))
            {
                m_okMarker = newIcon;
            }

            if (theme.TryGetIcon(
                @"editor.expressions.modifiedMarker",
                out newIcon,
                IconStyle.Default,
                IconSize.Compact))
            {
                m_modifiedMarker = newIcon;
            }

            if (theme.TryGetIcon(
                @"editor.expressions.errorMarker",
                out newIcon,
                IconStyle.Default,
                IconSize.Compact))
            {
                m_errorMarker = newIcon;
            }

            if (theme.TryGetIcon(
                @"editor.expressions.privateScope",
                out newIcon,
                IconStyle.Default,
                IconSize.Compact))
            {
                m_privateScopeMarker = newIcon;
            }

            if (theme.TryGetIcon(
                @"editor.expressions.staticScope",
                out newIcon,
                IconStyle.Default,
                IconSize.Compact))
            {
                m_staticScopeMarker = newIcon;
            }

            if (!(m_result is null))
            {
                // Rows with a result get the modified marker only when the value changed and may
                // change; otherwise the ok marker.
                SetIcon(m_isModified && m_canBeModified ? m_modifiedMarker : m_okMarker);
            }
        }

        public abstract Boolean IsSameExpandable(IExpandable<IExpressionsViewItem<TResult>> other);

        public String GetValueRepr()
        {
            // Slot 2 holds the value text as stored by SetValueAndType, or an empty string.
            return Values[2] as String ?? String.Empty;
        }


        protected abstract Boolean IsPrivate(IDebugExpressionResult result);

        protected abstract Boolean TryCreateItem(IDebugExpressionResult result, out ExpressionsViewItem<TResult> item);


        protected String GetExpressionString()
        {
            return Values[1] as String ?? String.Empty;
        }

        protected void SetIcon(Icon icon)
        {
            Values[0] = icon;
        }

        protected void SetExpressionString(String expression)
        {
            Values[1] = expression;
        }

        protected void SetValueAndType(ExecVariable variable)
        {
            SetValueAndType(variable.GetValueRepr(), variable.Id.TypeIdentifier);
        }

        protected void SetValueAndType(String valueRepr, String typeRepr)
        {
            // The value string passes through FirstLine before display, and a null value or type
            // becomes an empty string.
            Values[2] = valueRepr?.FirstLine() ?? String.Empty;
            Values[3] = typeRepr ?? String.Empty;
        }


        #region IExpandable

        public IEnumerable<IExpressionsViewItem<TResult>> Expandables
            => Children.OfType<IExpressionsViewItem<TResult>> ( );

        #endregion

        #region Private

        private void MakeExpandable()
        {
            ClearExpandable();

            // The placeholder is a plain TreeGridItem, not an expressions item, so Expandables and
            // the expand-state walk skip it.
            if (m_result.CanExpand)
            {
                m_canExpand = true;
                Children.Add(new TreeGridItem());
            }
        }

        private void ClearExpandable()
        {
            Children.Clear();
            m_canExpand = false;
            Expanded = false;
        }

        #endregion
    }
}
