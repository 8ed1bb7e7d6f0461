/*
 * Central editor state: the open codes and which one is active, the open project, panel selections
 * and search criteria, debugger and preview state, and notifications. As a workspace-bound
 * property object, it reports each change through IStateChange with StateScope flags and
 * PropertyChanged. The Trigger methods mark restore and execution phases, either for the editor as
 * a whole or for one IStateCode.
 */
using System.ComponentModel;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using RhinoCodeEditor.Editor.Panels;

namespace RhinoCodeEditor.Editor;

internal interface IState : IWorkspaceProperty<StateScope, IStateChange>, IProperty<StateScope, IStateChange>, INotifyPropertyChanged, IDisposable
{
    #region Editor

    Guid EditorGroup { get; }

    LanguageSpec? LanguageSpec { get; }

    EditorState CurrentState { get; }

    bool IsGroupExecuting { get; }

    #endregion

    #region Code

    IStateCode? ActiveCode { get; }

    bool HasCode { get; }
    
    IDebugControls? DebugControls { get; }

    /// <summary>
    /// Read-only here: change it only through SetPauseOnExceptionPolicy or
    /// ResetPauseOnExceptionPolicy.
    /// </summary>
    DebugPauseOnExceptionPolicy PauseOnExceptionPolicy { get; }

    void SetPauseOnExceptionPolicy(DebugPauseOnExceptionPolicy policy);

    void ResetPauseOnExceptionPolicy();

    IEnumerable<IStateCode> Codes { get; }

    bool ContainsCode(Guid codeId);

    bool ContainsCode(Template template);

    bool ContainsCode(CodeReference reference);

    bool ContainsCode(Diagnostic diagnostic);

    /// <summary>
    /// Codes can be found by id, template, reference or diagnostic. Each FindCode returns a
    /// nullable IStateCode, so callers check for null before use.
    /// </summary>
    IStateCode? FindCode(Guid codeId);

    IStateCode? FindCode(Template template);

    IStateCode? FindCode(CodeReference reference);

    IStateCode? FindCode(Diagnostic diagnostic);

    /// <summary>
    /// Unlike the removal methods, AddCode returns the IStateCode it holds for the added Code.
    /// </summary>
    IStateCode AddCode(Code code, AddOptions options);

    void RemoveCodes();

    void RemoveCodes(IEnumerable<Guid> codeIds);

    bool RemoveCode(Guid codeId);

    void ReorderCode(Guid id, int beforeIdx, int afterIdx);

    void ActivateCode(Guid codeId);

    #endregion

    #region Project

    IStateProject? ActiveProject { get; }

    bool HasProject { get; }

    /// <summary>
    /// Loads a new project and activates it.
    /// </summary>
    void OpenProject(IProject project);

    /// <summary>
    /// Deactivates the active project.
    /// </summary>
    void CloseProject();

    #endregion

    #region Panels

    BrowsersTray ActiveBrowser { get; set; }

    ConsoleTray ActiveConsole { get; set; }

    Uri? ExplorerDirectory { get; set; }

    Uri? TemplatesDirectory { get; set; }

    /// <summary>
    /// The three criteria properties are read-only. The Set methods below are the only way through
    /// this interface to change them, and each accepts null.
    /// </summary>
    ExplorerTrayCriteria? ActiveExplorerSearchCriteria { get; }

    SearchTrayCriteria? ActiveSearchCriteria { get; }

    HelpTrayCriteria? ActiveHelpSearchCriteria { get; }

    void SetExplorerSearchCriteria(ExplorerTrayCriteria? criteria);
    /// <summary>
    /// resetSearch goes with IStateChange.SearchCriteriaReset, whose comment asks for results to
    /// start from the first page when it is true.
    /// </summary>
    void SetSearchCriteria(SearchTrayCriteria? criteria, bool resetSearch);

    void SetHelpSearchCriteria(HelpTrayCriteria? criteria);

    CodeReference? ActiveReference { get; set; }

    ExecFrame? ActiveExecFrame { get; set; }

    bool ShowPrivateScopeVariables { get; set; }

    bool ShowContextLocks { get; set; }

    ICode? PreviewCode { get; }

    bool HasPreview { get; }

    /// <summary>
    /// Returns a Task and takes a delay, so a preview opened from a template completes
    /// asynchronously, unlike OpenPreview.
    /// </summary>
    Task OpenCodePreview(Template template, int delay);

    void OpenPreview(ICode code);

    void ClosePreview();

    #endregion

    #region Notify

    Notification? ActiveNotification { get; set; }

    bool HasNotification { get; }

    void DismissNotification();

    #endregion

    #region Workspaces

    bool SharedWorkspace { get; }

    void UpdateWorkspace();

    #endregion

    #region Observer

    void Refresh();

    void ForceRefresh();

    #endregion

    #region Restore

    /// <summary>
    /// Each Begin trigger has an End trigger with the same two overloads: one for the editor as a
    /// whole, one for a single IStateCode.
    /// </summary>
    void TriggerBeginRestore();

    void TriggerBeginRestore(IStateCode stateCode);

    void TriggerEndRestore();

    void TriggerEndRestore(IStateCode stateCode);

    #endregion

    #region Execute

    /// <summary>
    /// Takes the EditorState to enter, such as PlayingCode or DebuggingCode. TriggerEndDebug has no
    /// matching Begin overload of its own.
    /// </summary>
    void TriggerBeginExecute(EditorState state);

    void TriggerBeginExecute(EditorState state, IStateCode stateCode);

    void TriggerEndExecute();

    void TriggerEndExecute(IStateCode stateCode);

    void TriggerEndDebug();

    #endregion
}
