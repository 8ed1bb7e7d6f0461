using Eto.Forms;

using RhinoCodeEditor.Editor;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor
{
    /// <summary>
    /// A host's extra controls on the editor's dashboard, and optionally a menu of its own.
    /// </summary>
    public class CodeEditorDashboard : IControlBoard, IControlDashboard, IControlMenu
    {
        public CodeEditorDashboard(Panel panel, ButtonMenuItem menuItem = null)
        {
            Panel = panel;
            MenuItem = menuItem;
        }

        public Panel Panel { get; }

        public ButtonMenuItem MenuItem { get; }

        /// <summary>
        /// Called when the dashboard is themed or switches between compact and full size.
        /// </summary>
        protected virtual void OnRefresh(Theme theme, bool compact) { }

        IControlMenu IControlBoard.MenuController => MenuItem is null ? null : this;

        IControlDashboard IControlBoard.DashboardController => this;

        void IControlDashboard.Refresh(Theme theme, bool compact) => OnRefresh(theme, compact);

        void IControlMenu.Refresh(Theme theme) => OnRefresh(theme, false);
    }
}
