// Stand-in for the host's code runtime (Rhino.Runtime.Code): the editing entry point of a code.
// A language edited in its own editor (External, BrowserOnly) gets a window of its own with the
// code's text; any other language gives no edit context, so the editor hosts the code itself.
using Eto.Forms;
using Rhino.Runtime.Code.Editing;

namespace Rhino.Runtime.Code;

public partial class Code
{
    private Form _editorWindow;

    public ICodeEditContext Edit<TControl>(EditorOptions options, EditorTheme theme)
    {
        var kind = Language?.Capabilities.EditorKind ?? EditorKind.None;
        if (kind is EditorKind.External or EditorKind.BrowserOnly)
            ShowEditorWindow(theme);
        return null;
    }

    /// <summary>
    /// Opens (or brings up) the code's own editor window: a text area bound to the code's text.
    /// </summary>
    private void ShowEditorWindow(EditorTheme theme)
    {
        if (_editorWindow is not null)
        {
            _editorWindow.BringToFront();
            return;
        }

        var area = new TextArea { Text = Text, ReadOnly = Text.IsReadOnly };
        if (theme?.Font is { } font)
            area.Font = new Eto.Drawing.Font(font.Family, font.Size);
        area.TextChanged += (s, e) => Text.Set(area.Text);

        void OnChanged(Code code, TextChangedArgs args)
        {
            if (area.Text != Text)
                area.Text = Text;
        }

        void OnReadOnlySet(Code code, TextReadOnlySetEventArgs args) => area.ReadOnly = Text.IsReadOnly;

        Text.Changed += OnChanged;
        Text.ReadOnlySet += OnReadOnlySet;
        _editorWindow = new Form { Title = Title, Content = area, Size = new Eto.Drawing.Size(600, 400) };
        _editorWindow.Closed += (s, e) =>
        {
            Text.Changed -= OnChanged;
            Text.ReadOnlySet -= OnReadOnlySet;
            _editorWindow = null;
        };
        _editorWindow.Show();
    }
}
