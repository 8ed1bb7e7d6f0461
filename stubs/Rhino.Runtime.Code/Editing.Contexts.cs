// Stand-in for the host's code runtime (Rhino.Runtime.Code.Editing): how languages are edited and
// the edit contexts that host a code in a control.
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Editing;

/// <summary>
/// How a language is edited: in the editor's own tabs (Native; the code also calls this kind
/// SeparateEditor and Textual), in a browser only, in an external editor, or not at all.
/// </summary>
public enum EditorKind
{
    None = 0,
    Native = 1,
    SeparateEditor = Native,
    Textual = Native,
    BrowserOnly = 2,
    External = 3,
}

public enum TextCasing
{
    Lower,
    Upper,
    Title,
    Camel,
    Snake,
}

public class EditorContextErrorExpandedArgs : EventArgs
{
}

public interface IEditContext : IDisposable
{
    void SetTheme(EditorTheme theme);
    TWidget GetWidget<TWidget>();
}

/// <summary>
/// A live editor bound to one code.
/// </summary>
public interface ICodeEditContext : IEditContext
{
    Code Code { get; }
    event EditContextHandler<EditorContextMenuEventArgs> ContextMenu;
    event EditContextHandler<EditorContextOpenCodeArgs> OpenCode;
    event EditContextHandler<EditorContextErrorExpandedArgs> ErrorExpanded;
    void SetOptions(EditorOptions options);
    void SetReadOnly(bool readOnly);
    void Diagnose();
    Task Find(TextSearchCriteria criteria);
    Task Goto(TextPosition position);
    Task GotoFind(TextPosition position);
    Task<TextPosition> GetPosition();
    Task<string> GetSelected();
    Task TransformSelectedToCase(TextCasing casing);
    Task Break(TextPosition position);
    Task BreakWithException(TextPosition position, string message, string details);
    Task ClearBreak();
    Task FoldAll();
    Task UnfoldAll();
    Task FoldLevel(int level);
    Task UnfoldLevel(int level);
    Task FoldRegions();
    Task UnfoldRegions();
    Task Format();
    Task Format(FormatOptions options);
}

/// <summary>
/// An edit context that switches between a rendered preview and editing.
/// </summary>
public interface IEditContextPreview
{
    bool IsEditing { get; }
    void Edit();
    void Preview();
}

/// <summary>
/// Edits a project item (a template) in a dialog; edits are applied explicitly.
/// </summary>
public interface ITemplateEditContext : IEditContext, IValidatedContext
{
    string Title { get; }
    Template Template { get; }
    void ApplyEdits();
}

/// <summary>
/// Name and id of an editor implementation.
/// </summary>
public class EditorIdentity
{
    public EditorIdentity(string name, string id)
    {
        Name = name;
        Id = id;
    }

    public string Name { get; }
    public string Id { get; }

    public override string ToString() => $"{Name} ({Id})";
}

/// <summary>
/// An editor implementation: hosts a code in a control of a given type.
/// </summary>
public abstract class CodeEditor
{
    public abstract EditorIdentity Id { get; }
    public abstract bool CanEdit<TControl>();
    public abstract ICodeEditContext Edit<TControl>(Code code, EditorOptions options, EditorTheme theme);
}

/// <summary>
/// An editor implementation for one kind of code.
/// </summary>
public abstract class CodeEditor<TCode> : CodeEditor where TCode : Code
{
}
