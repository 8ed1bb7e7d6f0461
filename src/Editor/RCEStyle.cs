using Eto.Drawing;

namespace RhinoCodeEditor.Editor;

/// <summary>
/// The editor's style, kept in its workspace: the window's place and size, the control board and
/// theme changes.
/// </summary>
internal sealed class RCEStyle : WorkspaceProperty<StyleScope, IStyleChange>, IStyle
{
    private readonly StyleChange _change = new();
    private IControlBoard _controlBoard;

    /// <summary>
    /// The style of an editor whose workspace has none.
    /// </summary>
    public static WorkspaceStyle DefaultStyle { get; } = new()
    {
        Window = new WorkspaceEditorWindow(Point.Empty, new Size(1000, 700)),
    };

    public RCEStyle(RCE rce, Workspace workspace) : base(workspace)
    {
    }

    public override IStyleChange CurrentChange => _change;

    public WorkspaceEditorWindow Window
    {
        get => m_workspaceClosed ? WorkspaceEditorWindow.Empty : Workspace.Style.Window;
        set
        {
            if (m_workspaceClosed)
                return;
            Workspace.Style.Window = value;
            _change.WindowChanged = true;
            TriggerWorkspace();
        }
    }

    public IControlBoard ControlBoard
    {
        get => _controlBoard;
        set
        {
            _controlBoard = value;
            _change.ControlBoardChanged = true;
            Trigger();
        }
    }

    public void TriggerThemeChange()
    {
        _change.ThemeChanged = true;
        Trigger();
    }

    private sealed class StyleChange : PropertyChange<StyleScope>, IStyleChange
    {
        public override StyleScope Scope { get; protected set; }

        public bool ThemeChanged
        {
            get => Scope.HasFlag(StyleScope.Theme);
            set => Scope |= StyleScope.Theme;
        }

        public bool WindowChanged
        {
            get => Scope.HasFlag(StyleScope.Window);
            set => Scope |= StyleScope.Window;
        }

        public bool ControlBoardChanged
        {
            get => Scope.HasFlag(StyleScope.ControlBoard);
            set => Scope |= StyleScope.ControlBoard;
        }

        /// <summary>
        /// A fresh change starts at full scope, so the first notification applies everything.
        /// </summary>
        public StyleChange() { Scope = StyleScope.Any; }
    }
}
