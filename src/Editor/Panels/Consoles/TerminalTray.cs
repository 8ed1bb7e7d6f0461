/*
 * Console tray that hosts a terminal text area under a header with copy, clear and capture-mode
 * buttons, placed by hand in a pixel layout. Terminal events drive an error flag. Error text turns
 * the tray and header to the theme's error color, and clearing the text turns them back to the
 * terminal background. Both colors are transparent until UpdateStyle loads them. The right-click
 * menu is rebuilt on each request and lists reset-zoom and the capture toggle only while those
 * commands are enabled.
 */
using Rhino.UI;
using System;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Execution;
using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Editor.Commands;
using RhinoCodeEditor.Menus;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Editor.Panels.Consoles
{
    sealed class TerminalTray : BaseConsoleTray
    {
        readonly PixelLayout _container = new();

        readonly TerminalCopyContentsCommand _copyContentsCommand;
        readonly TerminalClearCommand _clearContentsCommand;
        readonly TerminalResetZoomCommand _resetZoomCommand;
        readonly TerminalToggleCaptureLineByLineCommand _toggleCaptureKindCommand;

        public ITerminal TextArea { get; } = new Terminal();

        public override ConsoleTray TrayType => ConsoleTray.Terminal;

        public bool HasError { get; private set; }

        Color _bgcolor = Colors.Transparent;
        Color _errorColor = Colors.Transparent;

        public TerminalTray(ICommands cmds, CodeEditorLaunchOptions options) : base(Localization.LocalizeString("Terminal", 393), options)
        {
            // Commands are looked up once and reused for the header buttons and for every context
            // menu.
            _copyContentsCommand = cmds.Find<TerminalCopyContentsCommand>();
            _clearContentsCommand = cmds.Find<TerminalClearCommand>();
            _resetZoomCommand = cmds.Find<TerminalResetZoomCommand>();
            _toggleCaptureKindCommand = cmds.Find<TerminalToggleCaptureLineByLineCommand>();

            TextArea.ErrorTextAdded += OnTerminalErrorWrote;
            TextArea.TextCleared += OnTerminalCleared;
            TextArea.ContextMenu += OnTerminalContextMenu;

            m_header.BottomBorderThickness = 0;

            // Each insert goes to index 0, so the final left-to-right order is copy, clear,
            // capture toggle, separator, the reverse of these calls.
            m_header.LeftTray.InsertSeparatorToTray(0, true);
            m_header.LeftTray.InsertToTray(0, _toggleCaptureKindCommand.CreateButton(), false);
            m_header.LeftTray.InsertToTray(0, _clearContentsCommand.CreateButton(), false);
            m_header.LeftTray.InsertToTray(0, _copyContentsCommand.CreateButton(), false);

            // The header sits at the top and the terminal directly below it, offset by the header
            // height; OnSizeChanged keeps that split when the tray is resized.
            _container.Add(m_header, 0, 0);
            _container.Add((Control)TextArea, 0, m_header.Height);
            Content = _container;
        }

        public void ShowError(ExecuteException execEx)
        {
            // A null exception writes nothing; otherwise the exception's full ToString text is
            // written as error text.
            if (execEx is null)
                return;

            TextArea.WriteError(execEx.ToString());
        }

        public override void UpdateStyle(RCE rce)
        {
            base.UpdateStyle(rce);

            (TextArea as IThemeable)?.UpdateTheme();

            _bgcolor = ThemeRegistry.ActiveTheme.TerminalBackgroundColor;
            _errorColor = ThemeRegistry.ActiveTheme.TerminalErrorColor;

            SetBackground();
        }

        public override void ClearView()
        {
            TextArea.ClearText();
        }

        public void CopyContents()
        {
            TextArea.CopyText();
        }

        public void ResetZoom()
        {
            // 1.0 is the unscaled zoom level.
            TextArea.Zoom = 1.0f;
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);

            // Sizes too small to fit anything under the header are ignored and the last layout is
            // kept; with a 24 pixel header, any height of 24 or less is skipped.
            if (Size.Width <= 0 || Size.Height <= m_header.Height)
                return;

            _container.Size = Size;
            // The terminal gets whatever height is left under the header: a 300 pixel tray with a
            // 24 pixel header gives it 276.
            m_header.Width = Size.Width;
            ((Control)TextArea).Size = new Size(Size.Width, Size.Height - m_header.Height);
        }


        void OnTerminalErrorWrote(ITerminal terminal)
        {
            HasError = true;
            SetBackground();
        }

        void OnTerminalCleared(ITerminal terminal)
        {
            HasError = false;
            SetBackground();
        }

        void OnTerminalContextMenu(object sender, MouseEventArgs e)
        {
            // A new menu is built for each request, so its items match the commands' current
            // Enabled state.
            var contextMenu = new TerminalContextMenu(this);
            contextMenu.UpdateTheme();
            contextMenu.Show();
        }

        void SetBackground()
        {
            // The error color wins while HasError is set; the header is painted too so it matches
            // the tray body.
            var color = HasError ? _errorColor : _bgcolor;
            BackgroundColor = color;
            m_header.BackgroundColor = color;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                TextArea.ErrorTextAdded -= OnTerminalErrorWrote;
                TextArea.TextCleared -= OnTerminalCleared;
                TextArea.ContextMenu -= OnTerminalContextMenu;
            }

            base.Dispose(disposing);
        }


        sealed class TerminalContextMenu : CommandContextMenu
        {
            public TerminalContextMenu(TerminalTray tray)
            {
                Items.Add(tray._copyContentsCommand.CreateMenuItem());
                Items.Add(tray._clearContentsCommand.CreateMenuItem());

                if (tray._resetZoomCommand.Enabled)
                    Items.Add(tray._resetZoomCommand.CreateMenuItem());

                if (tray._toggleCaptureKindCommand.Enabled)
                    Items.Add(tray._toggleCaptureKindCommand.CreateMenuItem());
            }
        }
    }
}
