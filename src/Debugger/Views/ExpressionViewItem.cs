/*
 * Tree row for the debugger expression views, with static factories for the two grouping rows:
 * global scope and non-public members.
 */
namespace RhinoCodeEditor.Debugger.Views
{
    using Eto.Drawing;
    using Eto.Forms;
    using Rhino;
    using Rhino.UI;
    using Rhino.Runtime.Code.Execution;
    using Rhino.Runtime.Code.Execution.Debugging;
    using RhinoCodeEditor.Controls;

    internal class ExpressionViewItem : DebuggerViewItem
    {
        public static string GLOBALS_NAME { get; } = Localization.LocalizeString(@"<globals>", 1);

        public static string NON_PUBLIC_NAME { get; } = Localization.LocalizeString(@"<non-public>", 52);


        public static ExpressionViewItem CreateGlobalScope(Icon icon)
        {
            var item = new ExpressionViewItem ();

            // The four slots match the icon, name, value and type cells; grouping rows show no
            // value or type.
            item.Values = [ icon, GLOBALS_NAME, null, null ];

            return item;
        }

        public static ExpressionViewItem CreatePrivateScope(Icon icon)
        {
            var item = new ExpressionViewItem ();

            item.Values = [ icon, NON_PUBLIC_NAME, null, null ];

            return item;
        }

        /// <summary>
        /// Protected so rows come only from the factories or subclasses.
        /// </summary>
        protected ExpressionViewItem() { }
    }
}
