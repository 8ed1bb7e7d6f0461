/*
 * Common base for the editor's dialogs: it keeps the editor instance and gives subclasses a style
 * hook and an internet check.
 */
using System.Threading.Tasks;
using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Dialogs;
using RhinoCodeEditor.Editor.Controls;

namespace RhinoCodeEditor.Editor.Dialogs
{
    internal class BaseRCEDialog : BaseDialog, IStyledControl
    {
        protected RCE m_rce;

        public BaseRCEDialog(RCE rce) : base(rce)
        {
            m_rce = rce;
        }

        public override void UpdateTheme()
        {
        }

        public StyleScope StyleScope { get; protected set; } = StyleScope.Theme;

        /// <summary>
        /// Subclasses override this to restyle their children, calling back here so that
        /// UpdateTheme still runs.
        /// </summary>
        public virtual void UpdateStyle(RCE rce)
        {
            UpdateTheme();
        }

        /// <summary>
        /// Returns quietly when connected; otherwise it only posts a warning, so callers carry on
        /// either way.
        /// </summary>
        protected static async Task EnsureInternetAccess(StatusTray statusTray)
        {
            if (await RCE.IsInternetConnectedAsync())
            {
                return;
            }

            // show the warning message in the status tray
            statusTray.ShowMessage("Internet access is required", ControlTrayMessageKind.Warning);
        }
    }
}
