/*
 * Base for the panels in the console area. It gives each panel a flat header sized from the theme
 * and a context marker, and shows a progress indicator between BeginRefresh and EndRefresh. The
 * progress color starts black and is only taken from the theme's border color once UpdateStyle
 * runs. The nested ContextMarker is a label naming an execution context. It blanks itself for
 * contexts belonging to the editor and can select the first run, the latest run or a given run
 * from debug results.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using RhinoCodeEditor.Themes;
using RhinoCodeEditor.Controls;

namespace RhinoCodeEditor.Editor.Panels.Consoles
{
    abstract class BaseConsoleTray : HeaderedPanel, IStyledControl
    {
        protected readonly ContextMarker m_ctxMarker;

        public StyleScope StyleScope { get; protected set; } = StyleScope.Theme;

        public abstract ConsoleTray TrayType { get; }

        protected Color m_progressColor = Colors.Black;

        public BaseConsoleTray(string header, CodeEditorLaunchOptions options)
        {
            Title = header;
            // Subtracting half the grab bar width makes the header plus half the splitter bar add
            // up to one theme header height.
            m_header.Height = Theme.HeaderHeight - Theme.SplitterGrabBarWidth / 2;
            m_header.TopBorderThickness = 0;
            m_header.BottomBorderThickness = 0;

            m_ctxMarker = new ContextMarker(options);
        }

        protected virtual void BeginRefresh()
        {
            m_header.ShowProgress(m_progressColor);
        }

        protected virtual void EndRefresh()
        {
            m_header.ClearProgress();
        }

        public virtual void UpdateStyle(RCE rce)
        {
            var theme = ThemeRegistry.ActiveTheme;

            base.UpdateTheme();
            BackgroundColor = theme.TrayColor;
            m_progressColor = theme.BorderColor;
        }

        public abstract void ClearView();

        public class ContextMarker : ControlTray.TrayContextLabel
        {
            readonly CodeEditorLaunchOptions _options;

            public ContextMarker(CodeEditorLaunchOptions options) : base()
            {
                _options = options;
                TextAlignment = TextAlignment.Right;
            }

            public override void SelectContext(ContextIdentity contextId)
            {
                // Contexts whose name starts with the configured editor context name are cleared
                // instead of shown. When that name is null, empty or whitespace, every context
                // goes to the base label.
                if (!string.IsNullOrWhiteSpace(_options.EditorContextName) && contextId.Name.StartsWith(_options.EditorContextName))
                {
                    SetClear();
                    return;
                }

                base.SelectContext(contextId);
            }

            public void ShowFirstRun(IDebugControls controls)
            {
                ShowSpecificRun(controls, 1);
            }

            public void ShowPausedRun(IDebugControls controls)
            {
                // The run count doubles as the id of the latest run. With 3 runs this shows the
                // last context of run 3; with 0 runs the label is set to none.
                ShowSpecificRun(controls, controls.Results.GetRunCount());
            }

            public void ShowSpecificRun(IDebugControls controls, int runId)
            {
                // Run ids start at 1, so zero or a negative id means there is no run to show.
                if (runId > 0)
                    SelectContext(controls.Results.GetLastContext(runId));
                else
                    SetNone();
            }
        }
    }
}
