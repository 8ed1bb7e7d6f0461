/*
 * User options the editor reads: panel visibility, compact layouts, execution and output behavior,
 * browser filters and code editor settings. As a workspace-bound property object, its changes come
 * out as IOptionsChange values scoped by OptionsScope, together with PropertyChanged.
 */
using System.ComponentModel;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;

namespace RhinoCodeEditor.Editor;

internal interface IOptions : IWorkspaceProperty<OptionsScope, IOptionsChange>, IProperty<OptionsScope, IOptionsChange>, INotifyPropertyChanged, IDisposable
{
    #region Editing

    bool ShowBrowser { get; set; }

    bool ShowConsole { get; set; }

    bool ShowDashboard { get; set; }

    bool CompactDashboard { get; set; }

    bool CompactTabs { get; set; }

    bool CompactBrowser { get; set; }

    bool CompactConsole { get; set; }

    bool AutoOpenExternEditors { get; set; }

    bool MinimizeOnExecute { get; set; }

    bool RecordUndoOnExecute { get; set; }

    bool CaptureOutputLineByLine { get; set; }

    int MaxRecentFiles { get; set; }

    BuildKind GetStreamKind(BuildKind buildKind);

    #endregion

    #region Browsing

    /// <summary>
    /// Browser filters are read and replaced as a whole sequence, not edited one by one through
    /// this interface.
    /// </summary>
    IEnumerable<BrowserFilter> BrowserFilters { get; set; }

    #endregion

    #region Editor options

    EditorOptions GetEditorOptions();

    /// <summary>
    /// Overload that takes a LanguageSpec, giving editor options for that specific language instead
    /// of the parameterless form.
    /// </summary>
    EditorOptions GetEditorOptions(LanguageSpec langSpec);

    EditorTheme GetEditorTheme();

    EmbeddedOptions GetEmbeddedOptions();

    /// <summary>
    /// Each Toggle method sets one code editor feature to the given state rather than flipping it,
    /// so passing true twice leaves the feature on.
    /// </summary>
    void ToggleLineNumbers(bool state);

    void ToggleWhiteSpaces(bool state);

    void ToggleMiniMap(bool state);

    void ToggleDiagnostics(bool state);

    void ToggleFormatting(bool state);

    void ToggleHover(bool state);

    void ToggleCompletion(bool state);

    void ToggleWordBasedComplete(bool state);

    void ToggleNestedComplete(bool state);

    void ToggleSnippetsComplete(bool state);

    #endregion
}
