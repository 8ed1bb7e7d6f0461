/*
 * Shared base for console trays that host a debugger tree view. It creates one view of the given
 * type, puts it in the panel container and forwards each debug event to it. Every public entry
 * point first points the context marker at a context through ViewRun, then hands the code and its
 * debug controls to the view, so the header label and the tree describe the same run. Subclasses
 * react to tree selection by overriding OnTreeSelectionChanged. Disposal detaches that handler
 * before disposing the view.
 */
using System;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Debugger.Views;
using RhinoCodeEditor.Editor.Commands;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Editor.Panels.Consoles
{
    abstract class BaseConsoleDebuggerTray<TDebuggerTree> : BaseConsoleTray where TDebuggerTree : DebuggerView, new()
    {
        /// <summary>
        /// Created by the new() constraint and owned by this tray; Dispose disposes it.
        /// </summary>
        protected readonly TDebuggerTree m_view = new();

        public TDebuggerTree DebugView => m_view;

        protected BaseConsoleDebuggerTray(ICommands cmds, string header,CodeEditorLaunchOptions options, bool showCtxLabel = true) : base(header,options)
        {
            m_view.SelectionChanged += OnTreeSelectionChanged;
            m_container.Content = m_view;

            // When showCtxLabel is false the marker is still updated by ViewRun but is never added
            // to the header, so nothing shows it.
            if (showCtxLabel)
                m_header.RightTray.AddToTray(m_ctxMarker, false);
        }

        public virtual void View(Code code)
        {
            ViewRun(code.DebugControls);
            DebugView.View(code, code.DebugControls);
        }

        public virtual void OnDebugStarted(Code code)
        {
            ViewRun(code.DebugControls);
            DebugView.OnDebugStarted(code, code.DebugControls);
        }

        public virtual void OnDebugUpdated(Code code)
        {
            ViewRun(code.DebugControls);
            DebugView.OnDebugUpdated(code, code.DebugControls);
        }

        public virtual void OnDebugStopped(Code code)
        {
            ViewRun(code.DebugControls);
            DebugView.OnDebugStopped(code, code.DebugControls);
        }

        public override void ClearView()
        {
            m_ctxMarker.SetClear();
            m_view.Clear();
        }

        public override void UpdateStyle(RCE rce)
        {
            base.UpdateStyle(rce);

            var theme = ThemeRegistry.ActiveTheme;
            m_view.UpdateTheme();

            m_view.BackgroundColor = theme.TrayColor;
        }

        protected virtual void ViewRun(IDebugControls controls)
        {
            // Follows Results.CurrentThread.CurrentFrame, so each debug event labels the context
            // of the top frame on the active thread.
            m_ctxMarker.SelectContext(controls.Results.CurrentThread.CurrentFrame.ContextId);
        }

        protected virtual void ViewRun(ContextIdentity contextIdentity)
        {
            m_ctxMarker.SelectContext(contextIdentity);
        }

        /// <summary>
        /// Empty by default; the constructor subscribes it to the view, so overriding it is how a
        /// subclass responds to selection.
        /// </summary>
        protected virtual void OnTreeSelectionChanged(object sender, EventArgs e)
        { }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_view.SelectionChanged -= OnTreeSelectionChanged;
                m_view.Dispose();
                // Detaching the content leaves the container holding no reference to the disposed
                // view.
                m_container.Content = null;
            }

            base.Dispose(disposing);
        }
    }
}
