/*
 * Holds the live editor state of one workspace: the ordered open codes and which one is active, an
 * optional project, a preview code, tray search criteria, a notification, and an editor mode that
 * moves between states such as idling, editing, restoring, executing, debugging and profiling.
 * Mutators record what changed as flags on one shared StateChange and then call Trigger or
 * TriggerWorkspace, and StateChange.Reset clears those flags and disposes codes removed in that
 * batch. Nested StateCode and StateProject wrappers subscribe to the events of their Code or
 * IProject and route them back into the private Trigger methods. The constructor restores codes
 * and project from Workspace.State, and UpdateWorkspace writes them back.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Execution.Profiling;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Registry;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Text;
using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Editor.Panels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Timers;
using Timer = System.Timers.Timer;

#nullable enable
namespace RhinoCodeEditor.Editor
{
  internal sealed class RCEState : WorkspaceProperty<StateScope, IStateChange>, IState
  {
    /// <summary>
    /// Backing field for CurrentState; write through the property so the StateChanged flag and the
    /// notification auto-dismiss run.
    /// </summary>
    private EditorState _state;

    /// <summary>
    /// Open codes in tab order. UpdateWorkspace persists the active code's position in this list as
    /// ActiveCodeIndex and the whole list as snapshots, and StateProject walks this list directly
    /// when it applies a project to the codes.
    /// </summary>
    private readonly List<StateCode> _codeStates = [];

    /// <summary>
    /// Either null or an element of _codeStates: the StateCode overload of SetActiveCode refuses
    /// entries that are not in the list, and the removal paths reselect or null it.
    /// </summary>
    private StateCode? _activeCode;
    private StateProject? _activeProject;

    /// <summary>
    /// One accumulator for the whole state: flags set by mutators combine by OR until
    /// StateChange.Reset clears them, so several changes can be published by a single Trigger.
    /// </summary>
    private readonly StateChange _change = new();
    /// <summary>
    /// Debounces diagnostics after typing: each text change stops and restarts this 500 ms timer,
    /// and only when 500 ms pass with no further edit does OnDelayedEditElapsed request a
    /// diagnostics reset. System.Timers.Timer raises Elapsed on a thread-pool thread unless a
    /// synchronizing object is set.
    /// </summary>
    private readonly Timer _codeDiagsResetTimer = new(500);

    private bool _showPrivateScope;
    private bool _isLockingContexts;
    /// <summary>
    /// Pending delayed preview from OpenCodePreview; ClearPreviewCode sets it to null, which the
    /// awaiting call reads as a cancellation.
    /// </summary>
    private PreviewSource? _previewRequest;

    /// <summary>
    /// The CurrentState setter drops this without a change flag when AutoDismiss is true, and
    /// TriggerTextChange drops it on every edit.
    /// </summary>
    private Notification? _activeNotification;

    private ExplorerTrayCriteria _explorerSearchCriteria = ExplorerTrayCriteria.None;
    private SearchTrayCriteria _searchCriteria = SearchTrayCriteria.None;
    private HelpTrayCriteria _helpCriteria = HelpTrayCriteria.None;

    /// <summary>
    /// Empty sentinels instead of null; the property setters turn a null assignment back into
    /// Empty, so readers need no null check.
    /// </summary>
    private CodeReference _activeReference = CodeReference.Empty;
    private ExecFrame _activeFrame = ExecFrame.Empty;

    /// <summary>
    /// Undo and redo stack from the editor; the per-code history is cleared on every text change,
    /// and Dispose sets this to null, which the ?. in TriggerTextChange tolerates.
    /// </summary>
    private RCE.EditorActionStack _actions;

    /// <summary>
    /// Run group taken from the launch options; group begin and end events raised by other
    /// workspaces are compared with it.
    /// </summary>
    public Guid EditorGroup { get; }

    /// <summary>
    /// Set once, in the constructor, from RCE.IsWorkspaceBorrowed for this workspace id.
    /// </summary>
    public bool SharedWorkspace { get; private set; } = true;

    /// <summary>
    /// Chosen in the constructor: the launch option wins unless it is LanguageSpec.Any, otherwise
    /// the workspace's saved spec is kept; restored snapshots that do not match it are skipped.
    /// </summary>
    public LanguageSpec LanguageSpec { get; }

    public EditorState CurrentState
    {
      get => _state;
      private set
      {
        // Assignment, not OR: setting the same state again writes false, which also clears a
        // StateChanged flag raised earlier in the same batch.
        _change.StateChanged = _state != value;
        _state = value;

        // Only auto-dismissing notifications are cleared here, and without setting
        // ActiveNotificationChanged or calling Trigger.
        if (_activeNotification is { AutoDismiss: true })
          DismissNotifQuietly();
      }
    }

    public override IStateChange CurrentChange => _change;

    /// <summary>
    /// True between a GroupBeginExecute and a GroupEndExecute raised by another workspace of the
    /// same EditorGroup; this workspace's own executions do not change it.
    /// </summary>
    public bool IsGroupExecuting { get; private set; }

    #region Code

    public IStateCode? ActiveCode => _activeCode;

    public bool HasCode => _activeCode is not null;

    public IDebugControls DebugControls { get; }

    public DebugPauseOnExceptionPolicy PauseOnExceptionPolicy => DebugControls.PauseOnExceptionPolicy;

    /// <summary>
    /// Stores the policy on the shared debug controls and flags it; no workspace snapshot is
    /// rewritten, so a plain Trigger follows.
    /// </summary>
    public void SetPauseOnExceptionPolicy(DebugPauseOnExceptionPolicy policy)
    {
      DebugControls.SetPauseOnExceptionPolicy(policy);

      _change.PauseOnExceptionPolicyChanged = true;

      Trigger();
    }

    public void ResetPauseOnExceptionPolicy()
    {
      DebugControls.ResetPauseOnExceptionPolicy();

      _change.PauseOnExceptionPolicyChanged = true;

      Trigger();
    }

    /// <summary>
    /// Returns a copy, so callers can enumerate it while codes are added or removed.
    /// </summary>
    public IEnumerable<IStateCode> Codes => _codeStates.ToArray();

    /// <summary>
    /// The ContainsCode overloads match by code id, by Template.Equals on the code, by
    /// CodeReference.References on the code's Uri, or by the diagnostic's reference Uri equalling
    /// the code's Uri.
    /// </summary>
    public bool ContainsCode(Guid codeId)
    {
      return _codeStates.Any(c => c.Code.Id == codeId);
    }

    public bool ContainsCode(Template template)
    {
      return _codeStates.Any(c => template.Equals(c.Code));
    }

    public bool ContainsCode(CodeReference reference)
    {
      return _codeStates.Any(c => reference.References(c.Code.Uri));
    }

    public bool ContainsCode(Diagnostic diagnostic)
    {
      return _codeStates.Any(c => c.Code.Uri == diagnostic.Reference.Uri);
    }

    /// <summary>
    /// The FindCode overloads use the same four matching rules as ContainsCode and return the first
    /// match in tab order, or null.
    /// </summary>
    public IStateCode? FindCode(Guid codeId)
    {
      return _codeStates.FirstOrDefault(c => c.Code.Id == codeId);
    }

    public IStateCode? FindCode(Template template)
    {
      return _codeStates.FirstOrDefault(c => template.Equals(c.Code));
    }

    public IStateCode? FindCode(CodeReference reference)
    {
      return _codeStates.FirstOrDefault(c => reference.References(c.Code.Uri));
    }

    public IStateCode? FindCode(Diagnostic diagnostic)
    {
      return _codeStates.FirstOrDefault(c => c.Code.Uri == diagnostic.Reference.Uri);
    }

    /// <summary>
    /// Opens a code or, if the same code is already open, just activates it. Returns null for a
    /// null code or while IsStateLocked reports a state above EditingCode, and in both cases
    /// nothing changes.
    /// </summary>
    public IStateCode? AddCode(Code code, AddOptions options)
    {
      if (code is null)
        return null;

      if (IsStateLocked())
        return null;

      // A null options argument falls back to AddOptions.Default.
      options ??= AddOptions.Default;

      StateCode? state = null;
      // Compares the wrapped Code with == against the argument; there is no break, so the last
      // match is kept.
      foreach (var stateCode in _codeStates)
        if (stateCode.Code == code)
          state = stateCode;

      if (state is null)
      {
        // Clear preview code if the actual code is coming into play.
        ClearPreviewCode();
        // New entries start locked or read-only according to the options, are inserted at the end
        // or after the active code, and are recorded as added for this batch.
        state = new StateCode(this, code, options.AddAsLocked, options.AddAsReadOnly);
        AddStateCode(state, options.AddAfterActive);
        _change.AddCode(state);
      }

      // Moves from Idling to EditingCode now that at least one code is open.
      TrySetEditOrIdleState();
      // Activating the code that is already active reports false, so re-adding the active code
      // leaves ActiveCodeChanged cleared.
      _change.ActiveCodeChanged = SetActiveCode(state);

      // Codes without storage are not added to the recent list.
      if (options.AddToRecent && code.HasStorage)
        Workspace.RecentCodes.Register(code);

      // UpdateWorkspace rewrites the snapshot first, so the published change and Workspace.State
      // agree.
      UpdateWorkspace();
      TriggerWorkspace();

      return state;
    }

    public void RemoveCodes()
    {
      RemoveStateCodes(_codeStates.ToArray());
    }

    /// <summary>
    /// codeIds is enumerated once per open code, so a lazy sequence is re-run each time; ids that
    /// match no open code are ignored.
    /// </summary>
    public void RemoveCodes(IEnumerable<Guid> codeIds)
    {
      RemoveStateCodes(_codeStates.Where(sc => codeIds.Contains(sc.Code.Id)).ToArray());
    }

    /// <summary>
    /// Closes one code and reports whether it was open and removed; false while locked or when the
    /// id is unknown. If the removed code was active, its left neighbour becomes active, else the
    /// code that took its index. Example: tabs [A, B, C] with B active: removing B at index 1
    /// activates A at index 0; removing A from [A, B] with A active finds nothing at index -1 and
    /// activates B, now at index 0.
    /// </summary>
    public bool RemoveCode(Guid codeId)
    {
      if (IsStateLocked())
        return false;

      if (FindCode(codeId) is StateCode stateCode)
      {
        var previousActive = _activeCode;

        if (RemoveStateCode(stateCode) is var index && index > -1)
        {
          // Clear preview code if the actual code is coming into play.
          ClearPreviewCode();

          // Removing a code that is not active leaves the active one as it is.
          if (previousActive is not null && previousActive == stateCode)
          {
            // If removing an index above 0, then activate the one prior to it.
            if (_codeStates.ElementAtOrDefault(index - 1) is { } previousCode)
            {
              _change.ActiveCodeChanged = SetActiveCode(previousCode);
            }
            // Otherwise, activate the one after, if above -1 index
            else if (_codeStates.ElementAtOrDefault(index) is { } nextCode)
            {
              _change.ActiveCodeChanged = SetActiveCode(nextCode);
            }
          }

          // Switches to Idling when the last code has gone.
          TrySetEditOrIdleState();
          _change.RemoveCode(stateCode);
          // With no codes left neither neighbour exists, so the active field still points at the
          // removed entry until it is nulled here.
          if (_codeStates.Count == 0)
          {
            _activeCode = null;
            _change.ActiveCodeChanged = true;
          }

          UpdateWorkspace();
          TriggerWorkspace();
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Moves a tab only if the code is currently at beforeIdx; afterIdx is the insert position
    /// after removal. Example: [A, B, C] moving A with beforeIdx 0 and afterIdx 2 removes A to give
    /// [B, C] and inserts at 2, giving [B, C, A]. An afterIdx beyond the shortened list makes
    /// List.Insert throw ArgumentOutOfRangeException. Preview clearing and the workspace update
    /// happen even when nothing moved.
    /// </summary>
    public void ReorderCode(Guid id, int beforeIdx, int afterIdx)
    {
      if (IsStateLocked())
        return;

      var active = _activeCode;

      // Find in actual state and update the order
      if (_codeStates.FindIndex(c => c.Code.Id == id) is var currentIndex && currentIndex == beforeIdx)
      {
        var code = _codeStates[beforeIdx];
        _codeStates.RemoveAt(beforeIdx);
        _codeStates.Insert(afterIdx, code);

        // Fix an added bug wherein the active code was being reset.
        _change.ActiveCodeChanged = SetActiveCode(active);
      }

      ClearPreviewCode();
      UpdateWorkspace();
      TriggerWorkspace();
    }

    /// <summary>
    /// Makes an open code active and closes any preview. While locked, or when the code is already
    /// active, only the preview is closed; an unknown id changes nothing and keeps the preview.
    /// </summary>
    public void ActivateCode(Guid codeId)
    {
      // Clear preview code if the actual code is coming into play.
      if (IsStateLocked())
      {
        ClosePreview();
        return;
      }

      if (ActiveCode is StateCode activeStateCode)
        if (activeStateCode.Code.Id.Equals(codeId))
        {
          ClosePreview();
          return;
        }

      if (FindCode(codeId) is StateCode stateCode)
      {
        _change.ActiveCodeChanged = SetActiveCode(stateCode);

        // Ensure that the actual code remains open after attempting a project activation
        SetPreviewCode(null);

        UpdateWorkspace();
        TriggerWorkspace();
      }
    }

    /// <summary>
    /// Bulk removal behind RemoveCodes. Unlike RemoveCode it does not pick a neighbour: the
    /// previous active code is kept if it survived, otherwise the first remaining tab, or null when
    /// none remain. ActiveCodeChanged is raised even when the active code stayed the same, and
    /// codes not found in the list are skipped without being recorded as removed.
    /// </summary>
    private void RemoveStateCodes(IEnumerable<StateCode> stateCodes)
    {
      if (IsStateLocked())
        return;

      // Clear preview code if the actual code is coming into play.
      ClearPreviewCode();

      var active = _activeCode;
      foreach (var code in stateCodes)
        if (RemoveStateCode(code) > -1)
          _change.RemoveCode(code);

      if (active is null || _codeStates.IndexOf(active) < 0)
      {
        _activeCode = _codeStates.FirstOrDefault();
      }
      else
      {
        _activeCode = active;
      }

      TrySetEditOrIdleState();

      _change.ActiveCodeChanged = true;

      UpdateWorkspace();
      TriggerWorkspace();
    }

    /// <summary>
    /// Inserts right after the active code when asked and a code is active, otherwise appends.
    /// Example: [A, B, C] with A active and afterActive true puts the new code at index 1. The
    /// active project, if any, is then applied to the new code; TrySetProject returns false for a
    /// null project, so with no project nothing changes.
    /// </summary>
    private int AddStateCode(StateCode stateCode, bool afterActive)
    {
      if (afterActive && ActiveCode is StateCode activeStateCode)
      {
        var index = _codeStates.IndexOf(activeStateCode) + 1;
        _codeStates.Insert(index, stateCode);

        stateCode.TrySetProject(ActiveProject?.Project);
        return index;
      }

      var last = _codeStates.Count - 1;
      _codeStates.Add(stateCode);

      stateCode.TrySetProject(ActiveProject?.Project);
      return last;
    }

    /// <summary>
    /// Unapplies the active project before removing, and returns the removed index or -1. It does
    /// not dispose: removed codes are disposed by StateChange.Reset once recorded with RemoveCode,
    /// or directly by Dispose.
    /// </summary>
    private int RemoveStateCode(StateCode stateCode)
    {
      var idx = _codeStates.IndexOf(stateCode);
      if (idx > -1)
      {
        stateCode.TryUnSetProject(ActiveProject?.Project);
        _codeStates.RemoveAt(idx);
        return idx;
      }

      return -1;
    }

    /// <summary>
    /// Activates the open code a reference points to and closes the preview. Returns true only when
    /// it found such a code that was not already active; ActiveReference and ActiveExecFrame use
    /// that result to choose between a workspace update with TriggerWorkspace and a plain Trigger.
    /// </summary>
    private bool SetActiveCode(CodeReference reference)
    {
      if (FindCode(reference) is StateCode stateCode)
      {
        if (ActiveCode is StateCode activeStateCode)
          if (activeStateCode.Code.Id.Equals(stateCode.Code.Id))
            return false;

        _change.ActiveCodeChanged = SetActiveCode(stateCode);

        // Ensure that the actual code remains open after attempting a project activation
        SetPreviewCode(null);

        return true;
      }

      return false;
    }

    /// <summary>
    /// Returns true only on an actual switch. A code not in the list, including null, gives false
    /// and leaves the active code unchanged; the list holds no nulls, so IndexOf(null) is -1.
    /// Identity is compared by Code.Id, so an entry with the active code's id counts as already
    /// active.
    /// </summary>
    private bool SetActiveCode(StateCode? stateCode)
    {
      var idx = _codeStates.IndexOf(stateCode);
      if (idx > -1)
      {
        var activeCode = _activeCode?.Code;
        if (activeCode is not null && activeCode.Id == stateCode!.Code.Id)
          return false;

        _activeCode = stateCode;
        return true;
      }

      return false;
    }

    private bool IsActiveCode(StateCode stateCode)
    {
      return ActiveCode == stateCode;
    }

    /// <summary>
    /// A state ordered after EditingCode blocks changes to the open code list.
    /// </summary>
    private bool IsStateLocked()
    {
      return CurrentState > EditorState.EditingCode;
    }

    /// <summary>
    /// Recomputes Idling or EditingCode only from states at or below EditingCode, so a running
    /// restore or execution is left untouched; returns whether it did so.
    /// </summary>
    private bool TrySetEditOrIdleState()
    {
      if (CurrentState <= EditorState.EditingCode)
      {
        SetEditOrIdleState();
        return true;
      }

      return false;
    }

    /// <summary>
    /// Unconditional variant used when a restore or execution ends: EditingCode if at least one
    /// code is open, otherwise Idling.
    /// </summary>
    private void SetEditOrIdleState()
    {
      CurrentState = _codeStates.Count > 0 ? EditorState.EditingCode : EditorState.Idling;
    }

    #endregion

    #region Projects

    public IStateProject? ActiveProject => _activeProject;

    public bool HasProject => ActiveProject is not null;

    /// <summary>
    /// Wraps the project, applies it to every open code, and requests a diagnostics reset if any
    /// code reported a change. Assigning ActiveBrowser sets its own flag and triggers once, before
    /// the workspace update and the final trigger here.
    /// </summary>
    public void OpenProject(IProject project)
    {
      _activeProject = new StateProject(this, project);
      if (_activeProject.TrySetCodeProjects())
        _change.CodeChange.DiagnosticsReset = true;

      _change.ActiveProjectChanged = true;

      ActiveBrowser = BrowsersTray.Project;

      UpdateWorkspace();
      TriggerWorkspace();
    }

    /// <summary>
    /// Reverses OpenProject: unapplies the project from the open codes, disposes the wrapper so its
    /// event handlers are removed, and returns the browser tray to the explorer. With no project
    /// open it still flags and publishes the change.
    /// </summary>
    public void CloseProject()
    {
      if (ActiveProject is StateProject activeProject)
      {
        if (activeProject.TryUnSetCodeProjects())
          _change.CodeChange.DiagnosticsReset = true;

        activeProject.Dispose();
      }

      _activeProject = null;

      _change.ActiveProjectChanged = true;

      ActiveBrowser = BrowsersTray.Explorer;

      UpdateWorkspace();
      TriggerWorkspace();
    }

    #endregion

    #region Controls

    /// <summary>
    /// Stored in Workspace.State rather than a field, so it persists with the workspace. The setter
    /// flags and triggers even when the value is unchanged.
    /// </summary>
    public BrowsersTray ActiveBrowser
    {
      get => Workspace.State.BrowserTray;
      set
      {
        _change.ActiveBrowserChanged = true;
        Workspace.State.BrowserTray = value;
        TriggerWorkspace();
      }
    }

    /// <summary>
    /// Same pattern as ActiveBrowser, for the console tray.
    /// </summary>
    public ConsoleTray ActiveConsole
    {
      get => Workspace.State.ConsoleTray;
      set
      {
        _change.ActiveConsoleChanged = true;
        Workspace.State.ConsoleTray = value;
        TriggerWorkspace();
      }
    }

    /// <summary>
    /// Both directory setters share BrowserDirectoryChanged, so the flag alone does not tell which
    /// folder changed.
    /// </summary>
    public Uri? ExplorerDirectory
    {
      get => Workspace.State.ExplorerFolder;
      set
      {
        Workspace.State.ExplorerFolder = value;
        _change.BrowserDirectoryChanged = true;
        Trigger();
      }
    }

    public Uri? TemplatesDirectory
    {
      get => Workspace.State.TemplatesFolder;
      set
      {
        Workspace.State.TemplatesFolder = value;
        _change.BrowserDirectoryChanged = true;
        Trigger();
      }
    }

    public ExplorerTrayCriteria ActiveExplorerSearchCriteria => _explorerSearchCriteria;

    public SearchTrayCriteria ActiveSearchCriteria => _searchCriteria;

    public HelpTrayCriteria ActiveHelpSearchCriteria => _helpCriteria;

    public void SetExplorerSearchCriteria(ExplorerTrayCriteria criteria)
    {
      _explorerSearchCriteria = criteria;

      _change.ExplorerSearchCriteriaChanged = true;

      Trigger();
    }

    /// <summary>
    /// resetSearch is assigned, not combined: passing false clears a reset requested earlier in the
    /// same batch.
    /// </summary>
    public void SetSearchCriteria(SearchTrayCriteria criteria, bool resetSearch)
    {
      _searchCriteria = criteria;

      _change.SearchCriteriaChanged = true;
      _change.SearchCriteriaReset = resetSearch;

      Trigger();
    }

    public void SetHelpSearchCriteria(HelpTrayCriteria criteria)
    {
      _helpCriteria = criteria;

      _change.HelpSearchCriteriaChanged = true;

      Trigger();
    }

    /// <summary>
    /// A null value is stored as Empty. If the reference names another open code, that code becomes
    /// active and the workspace snapshot is refreshed; otherwise only the reference change is
    /// published.
    /// </summary>
    public CodeReference ActiveReference
    {
      get => _activeReference;
      set
      {
        _activeReference = value ?? CodeReference.Empty;

        _change.ActiveReferenceChanged = true;

        if (SetActiveCode(_activeReference))
        {
          UpdateWorkspace();
          TriggerWorkspace();
        }
        else
          Trigger();
      }
    }

    /// <summary>
    /// Same flow as ActiveReference, with the frame's Reference selecting the code; null is stored
    /// as ExecFrame.Empty.
    /// </summary>
    public ExecFrame ActiveExecFrame
    {
      get => _activeFrame;
      set
      {
        _activeFrame = value ?? ExecFrame.Empty;

        _change.ActiveExecFrameChanged = true;

        if (SetActiveCode(_activeFrame.Reference))
        {
          UpdateWorkspace();
          TriggerWorkspace();
        }
        else
          Trigger();
      }
    }

    /// <summary>
    /// Raises DebuggerViewChanged on every set, even with the same value.
    /// </summary>
    public bool ShowPrivateScopeVariables
    {
      get => _showPrivateScope;
      set
      {
        _showPrivateScope = value;
        _change.DebuggerViewChanged = true;
        Trigger();
      }
    }

    /// <summary>
    /// Unlike ShowPrivateScopeVariables, this raises a change only when the value actually differs.
    /// </summary>
    public bool ShowContextLocks
    {
      get => _isLockingContexts;
      set
      {
        if (value != _isLockingContexts)
        {
          _isLockingContexts = value;
          _change.DebuggerViewChanged = true;
          Trigger();
        }
      }
    }

    /// <summary>
    /// Code shown without opening a tab. It is kept out of the open list: SetPreviewCode refuses
    /// codes whose id is already open, and AddCode clears the preview when a new code is opened.
    /// </summary>
    public ICode? PreviewCode { get; private set; }

    /// <summary>
    /// For an editor library entry a preview counts only if its card has a help URL that passes a
    /// reachability check given a one-second timeout; any other non-null preview counts.
    /// </summary>
    public bool HasPreview
    {
      get
      {
        if (PreviewCode is EditorLibraryEntry entry)
        {
          var helpUri = entry.Card?.HelpURL;

          return helpUri is not null && helpUri.Light.IsReachable(TimeSpan.FromSeconds(1));
        }

        return PreviewCode is not null;
      }
    }

    /// <summary>
    /// Shows a template as a preview. If a preview is already shown it is replaced at once;
    /// otherwise the request is parked in _previewRequest and shown after delay milliseconds unless
    /// ClearPreviewCode has set the field to null meanwhile. Task.Delay(0) completes at once, and a
    /// negative delay other than -1 throws. A template that PreviewSource cannot wrap is ignored.
    /// </summary>
    public async Task OpenCodePreview(Template template, int delay)
    {
      if (template is null)
        return;

      if (PreviewSource.TryCreate(template, out var preview))
      {
        if (HasPreview)
        {
          SetPreviewSource(preview);
        }
        else
        {
          _previewRequest = preview;
          await Task.Delay(delay);

          // Request was cancelled.
          if (_previewRequest == null)
            return;

          SetPreviewSource(preview);
        }
      }
    }

    /// <summary>
    /// Null is ignored. A code that is already open or cannot be previewed is refused by
    /// SetPreviewCode, but Trigger still runs.
    /// </summary>
    public void OpenPreview(ICode code)
    {
      if (code is null)
        return;

      SetPreviewCode(code);
      Trigger();
    }

    public void ClosePreview()
    {
      SetPreviewCode(null);
      Trigger();
    }

    /// <summary>
    /// Library entries are always previewable; other codes need at least one editable language that
    /// loads them.
    /// </summary>
    private static bool CanPreview(ICode icode)
    {
      return icode is EditorLibraryEntry || RCE.EditableLanguages.WhereLoads(icode, false).Any();
    }

    /// <summary>
    /// If the preview matches an open code, that code is activated instead of showing a second copy
    /// as a preview.
    /// </summary>
    private void SetPreviewSource(PreviewSource? preview)
    {
      if (preview is null)
        return;

      if (FindCode(preview)?.Code is Code realCode)
        ActivateCode(realCode.Id);
      else
      {
        SetPreviewCode(preview);
        Trigger();
      }
    }

    /// <summary>
    /// A non-null code replaces the preview only if its id is not open and CanPreview accepts it; a
    /// refused code leaves the current preview and sets no flag. Null clears the preview and flags
    /// it.
    /// </summary>
    private void SetPreviewCode(ICode? code)
    {
      if (code is not null)
      {
        if (!ContainsCode(code.Id) && CanPreview(code))
          PreviewCode = code;
        else
          return;
      }
      else
        PreviewCode = null;

      _change.PreviewChanged = true;
    }

    /// <summary>
    /// Cancels any pending delayed request even when nothing is shown, and flags PreviewChanged
    /// only if a preview was actually removed. It does not call Trigger; its callers do.
    /// </summary>
    private void ClearPreviewCode()
    {
      _previewRequest = null;

      if (PreviewCode is null)
        return;

      _change.PreviewChanged = true;
      PreviewCode = null;
    }

    /// <summary>
    /// Any assignment, null included, flags and triggers; DismissNotifQuietly bypasses both.
    /// </summary>
    public Notification? ActiveNotification
    {
      get => _activeNotification;
      set
      {
        _activeNotification = value;

        _change.ActiveNotificationChanged = true;

        Trigger();
      }
    }

    public bool HasNotification => ActiveNotification is not null;

    public void DismissNotification()
    {
      ActiveNotification = null;
    }

    private void DismissNotifQuietly()
    {
      _activeNotification = null;
    }
    #endregion

    /// <summary>
    /// Copies the live state into Workspace.State: the project's storage Uri (null with no project
    /// or an unstored one), a title from the project name if the workspace has none, the active
    /// code's index, and a snapshot per open code. Example: tabs [A, B] with B active store index
    /// 1; with no active code, IndexOf(null) stores -1. The constructor reads these values back.
    /// </summary>
    public void UpdateWorkspace()
    {
      if (HasProject)
      {
        var storage = _activeProject!.Project.Storage;
        if (storage is not null)
        {
          Workspace.State.Project = storage.Uri;

          if (string.IsNullOrWhiteSpace(Workspace.Title))
            Workspace.Title = _activeProject.Project.Identity.Name;
        }
        else
          Workspace.State.Project = null;
      }
      else
        Workspace.State.Project = null;

      Workspace.State.ActiveCodeIndex = _codeStates.IndexOf(_activeCode);
      Workspace.State.Codes = _codeStates.Select(sc => new Snapshot(sc.Code)).ToArray();
    }

    /// <summary>
    /// Snapshots the workspace before removing the codes, so Workspace.State keeps them for a later
    /// reopen. The removed codes are recorded for disposal at the next Reset, and Refresh then
    /// moves an unlocked state to Idling.
    /// </summary>
    public override void CloseWorkspace()
    {
      ClearPreviewCode();

      UpdateWorkspace();
      foreach (var code in _codeStates.ToArray())
        if (RemoveStateCode(code) > -1)
          _change.RemoveCode(code);

      _activeCode = null;
      _change.ActiveCodeChanged = true;

      Refresh();
    }

    /// <summary>
    /// While Initializing, the state is left alone until every editable language reports ready; in
    /// other states Idling or EditingCode is recomputed when unlocked. A Trigger follows in every
    /// case.
    /// </summary>
    public void Refresh()
    {
      var allReady = RCE.EditableLanguages.All(l => l.Status.IsReady);
      if (CurrentState != EditorState.Initializing || allReady)
        TrySetEditOrIdleState();

      Trigger();
    }

    /// <summary>
    /// Publishes a state change even if nothing changed, by raising StateChanged directly.
    /// </summary>
    public void ForceRefresh()
    {
      _change.StateChanged = true;
      Trigger();
    }

    /// <summary>
    /// Enters RestoringCode only from states ordered below it, so a second begin, or one during
    /// execution, is ignored.
    /// </summary>
    public void TriggerBeginRestore()
    {
      if (CurrentState < EditorState.RestoringCode)
      {
        CurrentState = EditorState.RestoringCode;
        Trigger();
      }
    }

    /// <summary>
    /// Per-code variant: the code is also forced read-only and locked through its override flags,
    /// which TriggerEndRestore(IStateCode) clears. The argument must be a StateCode from this
    /// state, or the cast throws InvalidCastException.
    /// </summary>
    public void TriggerBeginRestore(IStateCode stateCode)
    {
      var stateObject = (StateCode)stateCode;
      if (CurrentState < EditorState.RestoringCode)
      {
        _change.CodeChange.Set(stateCode.Code);
        stateObject.OverrideReadOnly(true);
        _change.CodeChange.ReadonlyChanged = true;
        stateObject.OverrideLocked(true);
        _change.CodeChange.LockChanged = true;

        CurrentState = EditorState.RestoringCode;

        Trigger();
      }
    }

    /// <summary>
    /// Ends a restore only if one is running; the next state depends on whether any codes are open.
    /// </summary>
    public void TriggerEndRestore()
    {
      if (EditorState.RestoringCode == CurrentState)
      {
        SetEditOrIdleState();
        Trigger();
      }
    }

    /// <summary>
    /// Clears the overrides set by the matching begin call and goes straight to EditingCode, even
    /// with no codes open, unlike the parameterless variant.
    /// </summary>
    public void TriggerEndRestore(IStateCode stateCode)
    {
      var stateObject = (StateCode)stateCode;
      if (EditorState.RestoringCode == CurrentState)
      {
        _change.CodeChange.Set(stateCode.Code);
        stateObject.OverrideReadOnly(false);
        _change.CodeChange.ReadonlyChanged = true;
        stateObject.OverrideLocked(false);
        _change.CodeChange.LockChanged = true;

        if (CurrentState != EditorState.EditingCode)
          CurrentState = EditorState.EditingCode;

        Trigger();
      }
    }

    /// <summary>
    /// The caller passes the execution state to enter, and the begin is refused from any state at
    /// or above ExecutingCode. RCE.OnGroupBeginExecute informs other workspaces of the same group;
    /// this instance's own handler ignores its workspace id.
    /// </summary>
    public void TriggerBeginExecute(EditorState state)
    {
      if (CurrentState < EditorState.ExecutingCode)
      {
        CurrentState = state;
        RCE.OnGroupBeginExecute(EditorGroup, Workspace.Id);
        Trigger();
      }
    }

    /// <summary>
    /// Before locking the code, its locked debugger contexts are cleared; ResetLockedContexts
    /// detaches the collection handler during the clear, so no separate locked-context trigger
    /// fires.
    /// </summary>
    public void TriggerBeginExecute(EditorState state, IStateCode stateCode)
    {
      var stateObject = (StateCode)stateCode;
      if (CurrentState < EditorState.ExecutingCode)
      {
        _change.CodeChange.Set(stateCode.Code);
        stateObject.ResetLockedContexts();
        _change.CodeChange.DebuggerLockedContextsChange = true;
        stateObject.OverrideReadOnly(true);
        _change.CodeChange.ReadonlyChanged = true;
        stateObject.OverrideLocked(true);
        _change.CodeChange.LockChanged = true;

        CurrentState = state;
        RCE.OnGroupBeginExecute(EditorGroup, Workspace.Id);

        Trigger();
      }
    }

    /// <summary>
    /// Trigger publishes the local return to Idling or EditingCode before other workspaces in the
    /// group are told that execution ended.
    /// </summary>
    public void TriggerEndExecute()
    {
      // Only reset the state if the editor is an execution state.
      if (CurrentState >= EditorState.ExecutingCode)
      {
        SetEditOrIdleState();
        Trigger();
        RCE.OnGroupEndExecute(EditorGroup, Workspace.Id);
      }
    }

    /// <summary>
    /// Undoes the begin call's overrides, requests a diagnostics reset and goes to EditingCode.
    /// Codes that TriggerDebuggerPaused marked as dependencies of this code get their base
    /// read-only and lock flags cleared here, while their DependencyOf id stays set. The debugger
    /// and profiler detach paths also end here.
    /// </summary>
    public void TriggerEndExecute(IStateCode stateCode)
    {
      var stateObject = (StateCode)stateCode;
      if (CurrentState >= EditorState.ExecutingCode)
      {
        _change.CodeChange.Set(stateCode.Code);
        stateObject.ResetLockedContexts();
        _change.CodeChange.DebuggerLockedContextsChange = true;
        stateObject.OverrideReadOnly(false);
        _change.CodeChange.ReadonlyChanged = true;
        stateObject.OverrideLocked(false);
        _change.CodeChange.LockChanged = true;
        _change.CodeChange.DiagnosticsReset = true;

        if (CurrentState != EditorState.EditingCode)
          CurrentState = EditorState.EditingCode;

        var primaryId = stateObject.Code.Id;
        foreach (var state in _codeStates)
        {
          if (state.DependencyOf == primaryId)
          {
            _change.CodeChange.DependentsChanged = true;

            state.SetReadOnly(false);
            state.SetLock(false);
          }
        }

        Trigger();
        RCE.OnGroupEndExecute(EditorGroup, Workspace.Id);
      }
    }

    /// <summary>
    /// Stops the debug controls of every open code inside Silent(), whose result the using
    /// declaration disposes when the method returns. Codes given the shared DebugControls by the
    /// StateCode constructor share one instance, so that instance can be stopped more than once.
    /// </summary>
    public void TriggerEndDebug()
    {
      using var _ = Silent();

      foreach (var state in _codeStates)
        state.Code.DebugControls?.Stop();
    }

    /// <summary>
    /// Ignored when already debugging, so repeated attach events do not relock the code or notify
    /// again. Otherwise the code is forced read-only and locked and the editor enters
    /// DebuggingCode.
    /// </summary>
    private void TriggerDebuggerAttached(StateCode stateCode)
    {
      if (EditorState.DebuggingCode != CurrentState)
      {
        RhinoCode.Logger.Info("Debugging started");

        _change.CodeChange.Set(stateCode.Code);
        stateCode.OverrideReadOnly(true);
        _change.CodeChange.ReadonlyChanged = true;
        stateCode.OverrideLocked(true);
        _change.CodeChange.LockChanged = true;
        _change.CodeChange.DebuggerChange = DebuggerStateChange.Attached;

        CurrentState = EditorState.DebuggingCode;
        RCE.OnGroupBeginExecute(EditorGroup, Workspace.Id);

        Trigger();
      }
    }

    /// <summary>
    /// Acts only while debugging; the Detached marker is set first, then
    /// TriggerEndExecute(stateCode) takes over.
    /// </summary>
    private void TriggerDebuggerDetached(StateCode stateCode)
    {
      if (EditorState.DebuggingCode == CurrentState)
      {
        _change.CodeChange.Set(stateCode.Code);
        _change.CodeChange.DebuggerChange = DebuggerStateChange.Detached;

        TriggerEndExecute(stateCode);
      }
    }

    /// <summary>
    /// On a pause in another file, that file is opened as a locked, read-only dependency after the
    /// active code and made active so the frame can be shown. If the frame's reference cannot make
    /// a code, the frame is shown in the paused code.
    /// </summary>
    private void TriggerDebuggerPaused(StateCode stateCode, ExecFrame frame)
    {
      if (EditorState.DebuggingCode == CurrentState)
      {
        // Add dependency code
        var primaryId = stateCode.Code.Id;
        if (FindCode(frame.Reference) is not StateCode dependencyCode)
        {
          if (frame.Reference.TryCreateCode(out var dependencyICode))
          {
            dependencyCode = new StateCode(this, dependencyICode, true, true);
            dependencyCode.SetAsDependencyOf(primaryId);
            AddStateCode(dependencyCode, true);
            _change.StateChanged = true;
            _change.AddCode(dependencyCode);
          }
          else
            dependencyCode = stateCode;
        }
        else if (dependencyCode.Code.Id != primaryId)
        {
          // A frame in an already open other code marks that code as a dependency and sets its
          // base read-only and lock flags, not the overrides, so it is the dependents loop in
          // TriggerEndExecute that releases them. A frame in the paused code itself skips both
          // branches.
          dependencyCode.SetAsDependencyOf(primaryId);
          dependencyCode.SetReadOnly(true);
          _change.CodeChange.ReadonlyChanged = true;
          dependencyCode.SetLock(true);
          _change.CodeChange.LockChanged = true;
        }

        // Every branch has assigned dependencyCode, hence the null-forgiving operator; its id
        // becomes the code change id for this batch.
        _change.CodeChange.Set(dependencyCode!.Code);
        _change.ActiveCodeChanged = SetActiveCode(dependencyCode);

        // Trigger change event
        _change.CodeChange.DebuggerChange = DebuggerStateChange.Paused;
        _change.CodeChange.DebuggerFrame = frame;

        Trigger();
      }
    }

    /// <summary>
    /// No state guard: used for debug reset, step and continue notifications and for swapped debug
    /// controls.
    /// </summary>
    private void TriggerDebuggerChange(StateCode stateCode, DebuggerStateChange stateChange)
    {
      _change.CodeChange.Set(stateCode.Code);
      _change.CodeChange.DebuggerChange = stateChange;

      Trigger();
    }

    /// <summary>
    /// Breakpoint changes from a code that is not active are dropped; the expression and
    /// locked-context variants below follow the same rule.
    /// </summary>
    private void TriggerDebuggerBreakpointsChange(StateCode stateCode)
    {
      if (IsActiveCode(stateCode))
      {
        _change.CodeChange.Set(stateCode.Code);
        _change.CodeChange.DebuggerBreakpointsChanged = true;

        Trigger();
      }
    }

    private void TriggerDebuggerExpressionsChange(StateCode stateCode)
    {
      if (IsActiveCode(stateCode))
      {
        _change.CodeChange.Set(stateCode.Code);
        _change.CodeChange.DebuggerExpressionsChanged = true;

        Trigger();
      }
    }

    private void TriggerDebuggerLockedContextsChange(StateCode stateCode)
    {
      if (IsActiveCode(stateCode))
      {
        _change.CodeChange.Set(stateCode.Code);
        _change.CodeChange.DebuggerLockedContextsChange = true;

        Trigger();
      }
    }

    /// <summary>
    /// Mirrors TriggerDebuggerAttached for the profiler, entering ProfilingCode unless it is
    /// already there.
    /// </summary>
    private void TriggerProfilerAttached(StateCode stateCode)
    {
      if (EditorState.ProfilingCode != CurrentState)
      {
        RhinoCode.Logger.Info("Profiling started");

        _change.CodeChange.Set(stateCode.Code);
        stateCode.OverrideReadOnly(true);
        _change.CodeChange.ReadonlyChanged = true;
        stateCode.OverrideLocked(true);
        _change.CodeChange.LockChanged = true;
        _change.CodeChange.ProfilerChange = ProfilerStateChange.Started;

        CurrentState = EditorState.ProfilingCode;
        RCE.OnGroupBeginExecute(EditorGroup, Workspace.Id);

        Trigger();
      }
    }

    private void TriggerProfilerChange(StateCode stateCode, ProfilerStateChange stateChange)
    {
      _change.CodeChange.Set(stateCode.Code);
      _change.CodeChange.ProfilerChange = stateChange;

      Trigger();
    }

    /// <summary>
    /// Acts only while profiling, then TriggerEndExecute(stateCode) takes over.
    /// </summary>
    private void TriggerProfilerDetached(StateCode stateCode)
    {
      if (EditorState.ProfilingCode == CurrentState)
      {
        _change.CodeChange.Set(stateCode.Code);
        _change.CodeChange.ProfilerChange = ProfilerStateChange.Started;

        TriggerEndExecute(stateCode);
      }
    }

    private void TriggerReadOnlyChange(StateCode stateCode)
    {
      _change.CodeChange.Set(stateCode.Code);
      _change.CodeChange.ReadonlyChanged = true;

      Trigger();
    }

    /// <summary>
    /// Each edit stops and restarts the debounce timer. Example: edits at 0, 200 and 400 ms lead to
    /// one diagnostics reset near 900 ms. When it fires, the reset targets whichever code is active
    /// then, which need not be the edited one.
    /// </summary>
    private void TriggerTextChange(StateCode stateCode)
    {
      _codeDiagsResetTimer.Stop();

      _change.CodeChange.Set(stateCode.Code);
      _change.CodeChange.TextChanged = true;

      _codeDiagsResetTimer.Start();

      // Clear RedoUndo stacks if values exist.
      _actions?.Clear(stateCode.Code.Id);

      DismissNotifQuietly();

      Trigger();
    }

    private void TriggerDiagnosticsChange(StateCode stateCode)
    {
      TriggerWith(() =>
      {
        _change.CodeChange.Set(stateCode.Code);
        _change.CodeChange.DiagnosticsChanged = true;
      });
    }

    /// <summary>
    /// Reached from the debounce timer's Elapsed handler, so it runs on the timer's thread.
    /// </summary>
    private void TriggerDiagnosticsReset(StateCode stateCode)
    {
      TriggerWith(() =>
      {
        _change.CodeChange.Set(stateCode.Code);
        _change.CodeChange.DiagnosticsReset = true;
      });
    }

    /// <summary>
    /// Storage changes register the code in recent codes again and rewrite the workspace snapshot,
    /// since the code may have just gained or changed its storage.
    /// </summary>
    private void TriggerStorageChange(StateCode stateCode)
    {
      TriggerWith(() =>
      {
        Workspace.RecentCodes.Register(stateCode.Code);
        UpdateWorkspace();
        _change.CodeChange.Set(stateCode.Code);
        _change.CodeChange.StorageChanged = true;
      });
    }

    /// <summary>
    /// Changes to input or output parameters also request a diagnostics reset.
    /// </summary>
    private void TriggerParamsChange(StateCode stateCode)
    {
      _change.CodeChange.Set(stateCode.Code);
      _change.CodeChange.ParamsChanged = true;
      _change.CodeChange.DiagnosticsReset = true;

      Trigger();
    }

    private void TriggerEnvironChange(StateCode stateCode)
    {
      _change.CodeChange.Set(stateCode.Code);
      _change.CodeChange.EnvironChanged = true;

      Trigger();
    }

    /// <summary>
    /// Project edits re-apply the project to every open code; a diagnostics reset is requested only
    /// if some code reported a change.
    /// </summary>
    private void TriggerProjectChange(StateProject stateProject)
    {
      _change.ProjectChange.Set(stateProject.Project);

      if (stateProject.TryUpdateCodeProjects())
        _change.CodeChange.DiagnosticsReset = true;

      _change.ProjectChange.ProjectChanged = true;

      Trigger();
    }

    private void TriggerProjectLibrariesChange(StateProject stateProject)
    {
      _change.ProjectChange.Set(stateProject.Project);

      if (stateProject.TryUpdateCodeProjects())
        _change.CodeChange.DiagnosticsReset = true;

      _change.ProjectChange.ProjectLibrariesChanged = true;

      Trigger();
    }

    /// <summary>
    /// Resource, storage and read-only changes of the project do not touch the open codes.
    /// </summary>
    private void TriggerProjectResourcesChange(StateProject stateProject)
    {
      _change.ProjectChange.Set(stateProject.Project);
      _change.ProjectChange.ProjectResourcesChanged = true;

      Trigger();
    }

    private void TriggerProjectStorageChange(StateProject stateProject)
    {
      _change.ProjectChange.Set(stateProject.Project);
      _change.ProjectChange.ProjectStorageChanged = true;

      Trigger();
    }

    private void TriggerProjectReadOnlyChange(StateProject stateProject)
    {
      _change.ProjectChange.Set(stateProject.Project);
      _change.ProjectChange.ProjectReadOnlyChange = true;

      Trigger();
    }

    /// <summary>
    /// Restores state from the workspace in a fixed order: launch options, debug controls, project,
    /// then codes, so that AddStateCode can apply the already restored project to each code and
    /// snapshot.CreateCode receives the debug controls. Failures are logged and shown as an error
    /// notification rather than thrown. Event subscriptions come last and are removed in Dispose.
    /// </summary>
    public RCEState(RCE rce, Workspace workspace) : base(workspace)
    {
      // Writes the field directly, so no change flag or Trigger runs during construction; a later
      // error replaces an earlier one.
      void NotifyError(string message)
      {
        _activeNotification = new Notification(message, ControlTrayMessageKind.Error, false);
      }

      _actions = rce.Actions;
      // StateChanged starts raised so the first publish reports the editor state.
      _change.StateChanged = true;
      EditorGroup = rce.LaunchOptions.RunGroup;

      var spec = workspace.State.LanguageSpec;
      if (rce.LaunchOptions.LanguageSpec != LanguageSpec.Any)
        spec = rce.LaunchOptions.LanguageSpec;

      LanguageSpec = spec;
      _change.LanguageSpecChanged = true;
      SharedWorkspace = RCE.IsWorkspaceBorrowed(workspace.Id);
      // The null-forgiving operator assumes a platform matching DebugControlsPlatform is
      // registered; this instance goes to restored codes and, through StateCode, to codes without
      // debug controls.
      DebugControls = RhinoCode.Platforms.QueryLatest(rce.LaunchOptions.DebugControlsPlatform)!
        .CreateDebugControls();

      var storageUri = Workspace.State.Project;
      if (storageUri is not null)
      {
        // A missing or unopenable project only produces a notification; the codes are still
        // restored.
        var storage = RhinoCode.StorageSites.CreateStorage(storageUri);
        if (storage is not null)
        {
          try
          {
            var project = RhinoCode.ProjectServers.CreateProject(storage);
            if (project is not null)
            {
              _activeProject = new StateProject(this, project);

              _change.ActiveProjectChanged = true;
            }
            else
            {
              RhinoCode.Logger.Error($"Error creating project from uri @ {storageUri}");
              NotifyError("Error opening project");
            }
          }
          catch (Exception e)
          {
            RhinoCode.Logger.Error($"Error opening project | {e}");
            NotifyError("Error opening project");
          }
        }
      }

      foreach (var snapshot in Workspace.State.Codes)
      {
        // Snapshots whose language spec does not match are logged and skipped, which shifts the
        // positions of later codes relative to the saved list.
        if (LanguageSpec.Matches(snapshot.LanguageSpec))
        {
          try
          {
            var stateCode = new StateCode(this, snapshot.CreateCode(DebugControls), false, false);
            AddStateCode(stateCode, false);
          }
          catch (Exception e)
          {
            RhinoCode.Logger.Error($"Error creating code | {e}");
            NotifyError("Error opening code");
          }
        }
        else
        {
          RhinoCode.Logger.Warn($"Code \"{snapshot}\" does not match state language spec.");
          continue;
        }
      }

      // Get the last used active, or open last open code.
      var activeCode = _codeStates.LastOrDefault();
      // The saved index picks the active code when it is within range; otherwise the last restored
      // code is used. Example: three codes restored and a saved index of 5 or -1 give the code at
      // index 2. Because skipped snapshots shift positions, an in-range index can land on a
      // different code than the one saved.
      if (Workspace.State.ActiveCodeIndex is { } idx)
      {
        if (idx >= 0 && idx <= _codeStates.Count - 1)
        {
          activeCode = _codeStates.ElementAt(idx);
        }
      }

      if (_codeStates.Any())
      {
        // The return value is not used; ActiveCodeChanged is raised explicitly below.
        SetActiveCode(activeCode);

        // Initialize code state, ensuring diagnostics analysis happen for schemes.
        _change.ActiveCodeChanged = true;
        _change.AddCodes(_codeStates);
        // With no codes restored, CurrentState keeps its initial value until Refresh or another
        // transition sets it.
        CurrentState = EditorState.EditingCode;
      }

      // Ensure the browser directory is set up.
      _change.BrowserDirectoryChanged = true;
      _change.ActiveBrowserChanged = true;

      // These handlers are held by RCE's static events and by RhinoCode.Platforms, which keep this
      // instance reachable until Dispose removes them.
      _codeDiagsResetTimer.Elapsed += OnDelayedEditElapsed;
      RCE.GroupBeginExecute += OnGroupBeginExecute;
      RCE.GroupEndExecute += OnGroupEndExecute;
      RhinoCode.Platforms.Registered += OnPlatformsChanged;
    }

    /// <summary>
    /// Only other workspaces of the same group change IsGroupExecuting; events for this workspace
    /// or for another group are ignored.
    /// </summary>
    private void OnGroupBeginExecute(Guid groupId, Guid workspaceId)
    {
      if (EditorGroup == groupId)
      {
        if (Workspace.Id == workspaceId)
          return;

        _change.StateChanged = true;
        IsGroupExecuting = true;
        Trigger();
      }
    }

    private void OnGroupEndExecute(Guid groupId, Guid workspaceId)
    {
      if (EditorGroup == groupId)
      {
        if (Workspace.Id == workspaceId)
          return;

        _change.StateChanged = true;
        IsGroupExecuting = false;
        Trigger();
      }
    }

    /// <summary>
    /// A newly registered platform republishes the current state without setting a flag.
    /// </summary>
    private void OnPlatformsChanged(IPlatform platform)
    {
      Trigger();
    }

    /// <summary>
    /// Stops the timer so it fires once per pause in typing; nothing happens if no code is active.
    /// </summary>
    private void OnDelayedEditElapsed(object? sender, ElapsedEventArgs e)
    {
      _codeDiagsResetTimer.Stop();

      if (HasCode)
        TriggerDiagnosticsReset(_activeCode!);
    }

    /// <summary>
    /// Detaches from the timer and static events before disposing the codes, which are removed
    /// directly rather than through StateChange; _actions is nulled last.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        _codeDiagsResetTimer.Elapsed -= OnDelayedEditElapsed;
        _codeDiagsResetTimer.Dispose();
        RhinoCode.Platforms.Registered -= OnPlatformsChanged;
        RCE.GroupBeginExecute -= OnGroupBeginExecute;
        RCE.GroupEndExecute -= OnGroupEndExecute;

        foreach (var stateCode in _codeStates.ToArray())
        {
          RemoveStateCode(stateCode);
          stateCode.Dispose();
        }

        _activeCode = null;
        _actions = null!;
      }

      base.Dispose(disposing);
    }

    /// <summary>
    /// Per-code part of a change batch: one StateScope bit per flag, plus debugger and profiler
    /// values. Scope here is a plain auto-property that StateChange merges into its own Scope.
    /// </summary>
    private sealed class StateCodeChange : PropertyChange<StateScope>, IStateCodeChange
    {
      private DebuggerStateChange _debugger;
      private ProfilerStateChange _profiler;

      /// <summary>
      /// The boolean flag setters here and in the other change classes share one pattern: true ORs
      /// the bit in, false masks it out.
      /// </summary>
      public bool ReadonlyChanged
      {
        get => Scope.HasFlag(StateScope.CodeReadonlyChange);
        set
        {
          if (value)
            Scope |= StateScope.CodeReadonlyChange;
          else
            Scope &= ~StateScope.CodeReadonlyChange;
        }
      }

      public bool LockChanged
      {
        get => Scope.HasFlag(StateScope.CodeLockChange);
        set
        {
          if (value)
            Scope |= StateScope.CodeLockChange;
          else
            Scope &= ~StateScope.CodeLockChange;
        }
      }

      public bool TextChanged
      {
        get => Scope.HasFlag(StateScope.CodeTextChange);
        set
        {
          if (value)
            Scope |= StateScope.CodeTextChange;
          else
            Scope &= ~StateScope.CodeTextChange;
        }
      }

      public bool DiagnosticsChanged
      {
        get => Scope.HasFlag(StateScope.CodeDiagnosticsChange);
        set
        {
          if (value)
            Scope |= StateScope.CodeDiagnosticsChange;
          else
            Scope &= ~StateScope.CodeDiagnosticsChange;
        }
      }

      public bool DiagnosticsReset
      {
        get => Scope.HasFlag(StateScope.CodeDiagnosticsReset);
        set
        {
          if (value)
            Scope |= StateScope.CodeDiagnosticsReset;
          else
            Scope &= ~StateScope.CodeDiagnosticsReset;
        }
      }

      public bool StorageChanged
      {
        get => Scope.HasFlag(StateScope.CodeStorageChange);
        set
        {
          if (value)
            Scope |= StateScope.CodeStorageChange;
          else
            Scope &= ~StateScope.CodeStorageChange;
        }
      }

      public bool ParamsChanged
      {
        get => Scope.HasFlag(StateScope.CodeParamsChange);
        set
        {
          if (value)
            Scope |= StateScope.CodeParamsChange;
          else
            Scope &= ~StateScope.CodeParamsChange;
        }
      }

      public bool EnvironChanged
      {
        get => Scope.HasFlag(StateScope.CodeEnvironChange);
        set
        {
          if (value)
            Scope |= StateScope.CodeEnvironChange;
          else
            Scope &= ~StateScope.CodeEnvironChange;
        }
      }

      public bool DependentsChanged
      {
        get => Scope.HasFlag(StateScope.CodeDependentsChange);
        set
        {
          if (value)
            Scope |= StateScope.CodeDependentsChange;
          else
            Scope &= ~StateScope.CodeDependentsChange;
        }
      }

      /// <summary>
      /// Assigning any value, NoChange included, raises CodeDebuggerChange; the value itself says
      /// what happened. ProfilerChange works the same way.
      /// </summary>
      public DebuggerStateChange DebuggerChange
      {
        get => _debugger;
        set
        {
          _debugger = value;
          Scope |= StateScope.CodeDebuggerChange;
        }
      }

      public bool DebuggerBreakpointsChanged
      {
        get => Scope.HasFlag(StateScope.CodeDebuggerBreakpointsChange);
        set
        {
          if (value)
            Scope |= StateScope.CodeDebuggerBreakpointsChange;
          else
            Scope &= ~StateScope.CodeDebuggerBreakpointsChange;
        }
      }

      public bool DebuggerExpressionsChanged
      {
        get => Scope.HasFlag(StateScope.CodeDebuggerExpressionsChange);
        set
        {
          if (value)
            Scope |= StateScope.CodeDebuggerExpressionsChange;
          else
            Scope &= ~StateScope.CodeDebuggerExpressionsChange;
        }
      }

      public bool DebuggerLockedContextsChange
      {
        get => Scope.HasFlag(StateScope.CodeDebuggerLockedContextsChange);
        set
        {
          if (value)
            Scope |= StateScope.CodeDebuggerLockedContextsChange;
          else
            Scope &= ~StateScope.CodeDebuggerLockedContextsChange;
        }
      }

      public ExecFrame DebuggerFrame { get; set; } = ExecFrame.Empty;

      public ProfilerStateChange ProfilerChange
      {
        get => _profiler;
        set
        {
          _profiler = value;
          Scope |= StateScope.CodeProfilerChange;
        }
      }

      public bool AnyChanges() => Scope != StateScope.None;

      public override StateScope Scope { get; protected set; }

      /// <summary>
      /// Only the id is kept, and the last Set wins: if two codes change in one batch, the flags
      /// accumulate but the id names the second code.
      /// </summary>
      public void Set(ICode code) => Id = code.Id;

      /// <summary>
      /// Scope is cleared last because the DebuggerChange and ProfilerChange setters above OR their
      /// bits back in.
      /// </summary>
      public override void Reset()
      {
        base.Reset();

        DebuggerChange = DebuggerStateChange.NoChange;
        DebuggerFrame = ExecFrame.Empty;
        ProfilerChange = ProfilerStateChange.NoChange;
        Scope = StateScope.None;
      }
    }

    private sealed class StateProjectChange : PropertyChange<StateScope>, IStateProjectChange
    {
      /// <summary>
      /// The getter uses HasFlag on AnyProject, which is true only when every bit of that mask is
      /// set. Clearing keeps only the bits inside AnyCodeChange and AnyEditor.
      /// </summary>
      public bool ProjectChanged
      {
        get => Scope.HasFlag(StateScope.AnyProject);
        set
        {
          if (value)
            Scope |= StateScope.AnyProject;
          else
            Scope &= StateScope.AnyCodeChange | StateScope.AnyEditor;
        }
      }

      public bool ProjectLibrariesChanged
      {
        get => Scope.HasFlag(StateScope.ProjectLibrariesChange);
        set
        {
          if (value)
            Scope |= StateScope.ProjectLibrariesChange;
          else
            Scope &= ~StateScope.ProjectLibrariesChange;
        }
      }

      public bool ProjectResourcesChanged
      {
        get => Scope.HasFlag(StateScope.ProjectResourcesChange);
        set
        {
          if (value)
            Scope |= StateScope.ProjectResourcesChange;
          else
            Scope &= ~StateScope.ProjectResourcesChange;
        }
      }

      public bool ProjectStorageChanged
      {
        get => Scope.HasFlag(StateScope.ProjectStorageChange);
        set
        {
          if (value)
            Scope |= StateScope.ProjectStorageChange;
          else
            Scope &= ~StateScope.ProjectStorageChange;
        }
      }

      public bool ProjectReadOnlyChange
      {
        get => Scope.HasFlag(StateScope.ProjectReadOnlyChange);
        set
        {
          if (value)
            Scope |= StateScope.ProjectReadOnlyChange;
          else
            Scope &= ~StateScope.ProjectReadOnlyChange;
        }
      }

      public bool AnyChanges() => Scope != StateScope.None;

      public override StateScope Scope { get; protected set; }

      public void Set(IProject project) => Id = project.Id;
    }

    /// <summary>
    /// Top-level batch: editor-wide flags in _scope, plus the code and project sub-batches and the
    /// lists of added and removed codes.
    /// </summary>
    private sealed class StateChange : PropertyChange<StateScope>, IStateChange
    {
      private readonly List<StateCode> _addedCodes = [];
      private readonly List<StateCode> _removedCodes = [];

      private readonly StateCodeChange _codeChange = new();
      private readonly StateProjectChange _projectChange = new();

      private StateScope _scope;

      public override StateScope Scope
      {
        // Reads merge all three scopes but writes go only to _scope, so a flag setter here that
        // ORs or masks Scope copies any pending code or project bits into _scope. Reset clears all
        // three, so these copies do not outlive a batch.
        get => _scope | _codeChange.Scope | _projectChange.Scope;
        protected set => _scope = value;
      }

      public bool StateChanged
      {
        get => Scope.HasFlag(StateScope.CurrentStateChange);
        set
        {
          if (value)
            Scope |= StateScope.CurrentStateChange;
          else
            Scope &= ~StateScope.CurrentStateChange;
        }
      }

      public bool ActiveNotificationChanged
      {
        get => Scope.HasFlag(StateScope.ActiveNotificationChange);
        set
        {
          if (value)
            Scope |= StateScope.ActiveNotificationChange;
          else
            Scope &= ~StateScope.ActiveNotificationChange;
        }
      }

      public bool ActiveCodeChanged
      {
        get => Scope.HasFlag(StateScope.ActiveCodeChange);
        set
        {
          if (value)
            Scope |= StateScope.ActiveCodeChange;
          else
            Scope &= ~StateScope.ActiveCodeChange;
        }
      }

      public bool ActiveProjectChanged
      {
        get => Scope.HasFlag(StateScope.ActiveProjectChange);
        set
        {
          if (value)
            Scope |= StateScope.ActiveProjectChange;
          else
            Scope &= ~StateScope.ActiveProjectChange;
        }
      }

      public bool ActiveBrowserChanged
      {
        get => Scope.HasFlag(StateScope.ActiveBrowserChanged);
        set
        {
          if (value)
            Scope |= StateScope.ActiveBrowserChanged;
          else
            Scope &= ~StateScope.ActiveBrowserChanged;
        }
      }

      public bool SearchCriteriaChanged
      {
        get => Scope.HasFlag(StateScope.SearchCriteriaChanged);
        set
        {
          if (value)
            Scope |= StateScope.SearchCriteriaChanged;
          else
            Scope &= ~StateScope.SearchCriteriaChanged;
        }
      }

      public bool SearchCriteriaReset
      {
        get => Scope.HasFlag(StateScope.SearchCriteriaReset);
        set
        {
          if (value)
            Scope |= StateScope.SearchCriteriaReset;
          else
            Scope &= ~StateScope.SearchCriteriaReset;
        }
      }

      public bool HelpSearchCriteriaChanged
      {
        get => Scope.HasFlag(StateScope.HelpSearchCriteriaChanged);
        set
        {
          if (value)
            Scope |= StateScope.HelpSearchCriteriaChanged;
          else
            Scope &= ~StateScope.HelpSearchCriteriaChanged;
        }
      }

      public bool ExplorerSearchCriteriaChanged
      {
        get => Scope.HasFlag(StateScope.ExplorerSearchCriteriaChanged);
        set
        {
          if (value)
            Scope |= StateScope.ExplorerSearchCriteriaChanged;
          else
            Scope &= ~StateScope.ExplorerSearchCriteriaChanged;
        }
      }

      public bool BrowserDirectoryChanged
      {
        get => Scope.HasFlag(StateScope.BrowserDirectoryChanged);
        set
        {
          if (value)
            Scope |= StateScope.BrowserDirectoryChanged;
          else
            Scope &= ~StateScope.BrowserDirectoryChanged;
        }
      }

      public bool ActiveConsoleChanged
      {
        get => Scope.HasFlag(StateScope.ActiveConsoleChanged);
        set
        {
          if (value)
            Scope |= StateScope.ActiveConsoleChanged;
          else
            Scope &= ~StateScope.ActiveConsoleChanged;
        }
      }

      public bool ActiveReferenceChanged
      {
        get => Scope.HasFlag(StateScope.ActiveReferenceChanged);
        set
        {
          if (value)
            Scope |= StateScope.ActiveReferenceChanged;
          else
            Scope &= ~StateScope.ActiveReferenceChanged;
        }
      }

      public bool ActiveExecFrameChanged
      {
        get => Scope.HasFlag(StateScope.ActiveExecFrameChanged);
        set
        {
          if (value)
            Scope |= StateScope.ActiveExecFrameChanged;
          else
            Scope &= ~StateScope.ActiveExecFrameChanged;
        }
      }

      public bool DebuggerViewChanged
      {
        get => Scope.HasFlag(StateScope.DebuggerViewChanged);
        set
        {
          if (value)
            Scope |= StateScope.DebuggerViewChanged;
          else
            Scope &= ~StateScope.DebuggerViewChanged;
        }
      }

      public bool PreviewChanged
      {
        get => Scope.HasFlag(StateScope.PreviewChanged);
        set
        {
          if (value)
            Scope |= StateScope.PreviewChanged;
          else
            Scope &= ~StateScope.PreviewChanged;
        }
      }

      public bool LanguageSpecChanged
      {
        get => Scope.HasFlag(StateScope.LanguageSpecChanged);
        set
        {
          if (value)
            Scope |= StateScope.LanguageSpecChanged;
          else
            Scope &= ~StateScope.LanguageSpecChanged;
        }
      }

      public bool PauseOnExceptionPolicyChanged
      {
        get => Scope.HasFlag(StateScope.PauseOnExceptionPolicyChanged);
        set
        {
          if (value)
            Scope |= StateScope.PauseOnExceptionPolicyChanged;
          else
            Scope &= ~StateScope.PauseOnExceptionPolicyChanged;
        }
      }

      public bool OpenCodesChanged
      {
        get => Scope.HasFlag(StateScope.OpenCodesChanged);
        set
        {
          if (value)
            Scope |= StateScope.OpenCodesChanged;
          else
            Scope &= ~StateScope.OpenCodesChanged;
        }
      }

      public IStateCodeChange Code => _codeChange;

      public IStateProjectChange Project => _projectChange;

      public IEnumerable<IStateCode> AddedCodes => _addedCodes.AsEnumerable();

      public IEnumerable<IStateCode> RemovedCodes => _removedCodes.AsEnumerable();

      /// <summary>
      /// A code change counts if the active code switched, the open list changed, or the per-code
      /// batch has any bit set.
      /// </summary>
      public bool AnyCodeChanges() => ActiveCodeChanged || OpenCodesChanged || CodeChange.AnyChanges();

      public bool AnyProjectChanges() => ActiveProjectChanged || ProjectChange.AnyChanges();

      public StateCodeChange CodeChange => _codeChange;

      public StateProjectChange ProjectChange => _projectChange;

      /// <summary>
      /// Adding or removing a code raises OpenCodesChanged along with the list entry; removed
      /// entries stay undisposed until Reset.
      /// </summary>
      public void AddCode(StateCode code)
      {
        _addedCodes.Add(code);
        OpenCodesChanged = true;
      }

      public void AddCodes(IEnumerable<StateCode> codes)
      {
        _addedCodes.AddRange(codes);
        OpenCodesChanged = true;
      }

      public void RemoveCode(StateCode code)
      {
        _removedCodes.Add(code);
        OpenCodesChanged = true;
      }

      public override void Reset()
      {
        base.Reset();

        _scope = StateScope.None;
        _codeChange.Reset();
        _projectChange.Reset();
        _addedCodes.Clear();

        // Removed codes are disposed only here, so they stay usable for anything reading
        // RemovedCodes before the batch ends. Added codes are just forgotten, not disposed.
        _removedCodes.ForEach(rc => rc.Dispose());
        _removedCodes.Clear();
      }
    }

    /// <summary>
    /// Base for the wrappers, holding the owning RCEState for event forwarding. Dispose runs the
    /// virtual Dispose(bool) first and only then clears m_state, so subclasses detach their
    /// handlers while the owner is still reachable.
    /// </summary>
    public abstract class StateObject<TObject> : IDisposable
    {
      protected RCEState m_state;

      public StateObject(RCEState state) => m_state = state;

      public void Dispose()
      {
        Dispose(true);
        GC.SuppressFinalize(this);

        m_state = null!;
      }

      protected virtual void Dispose(bool disposing) { }
    }

    /// <summary>
    /// Wraps one open Code: keeps read-only and lock flags, debugger attach state and dependency
    /// marking, applies or removes the active project, and turns the code's events into calls on
    /// the owning RCEState. Two flag pairs exist: the base flags come from construction and
    /// dependency handling, the overrides are toggled by restore, execution, debugging and
    /// profiling.
    /// </summary>
    private sealed class StateCode : StateObject<Code>, IEquatable<StateCode>, IStateCode
    {
      private bool _readOnly;
      private bool _overrideReadOnly;

      private bool _locked;
      private bool _overrideLocked;

      public Code Code { get; }

      /// <summary>
      /// Gets whether the source code piece can be edited.
      /// </summary>
      public bool ReadOnly
      {
        // True if the base flag, the text's read-only flag or a read-only storage says so; only
        // when all three allow editing does the override decide. Clearing the override therefore
        // cannot make a read-only file editable.
        get
        {
          if (!_readOnly)
          {
            if (!Code.Text.IsReadOnly)
            {
              if (!Code.HasStorage || !Code.Storage.IsReadOnly)
              {
                return _overrideReadOnly;
              }
            }
          }

          return true;
        }
      }

      /// <summary>
      /// Gets whether the source code is locked.
      /// </summary>
      public bool Locked => _locked || _overrideLocked;

      /// <summary>
      /// Set when a debugger or profiler attach names this code's id and cleared on detach; both
      /// tracers share this one flag.
      /// </summary>
      public bool IsAttached { get; private set; }

      /// <summary>
      /// Refreshed from Code.StoredStatus on text, parameter, diagnostics and storage events.
      /// </summary>
      public StorageStatus LastStoredStatus { get; private set; } = StorageStatus.Saved;

      /// <summary>
      /// Id of the code whose debug pause opened or claimed this one; Guid.Empty otherwise.
      /// </summary>
      public Guid DependencyOf { get; private set; } = Guid.Empty;

      /// <summary>
      /// Debugger contexts held by this code; its changes reach the state only while the
      /// debug-controls subscription is active.
      /// </summary>
      public ContextIdentityGroup LockedContexts { get; } = [];

      /// <summary>
      /// A null code throws. A code without debug controls gets the state's shared DebugControls,
      /// so all such codes share one instance. Inputs are seeded from the project servers' defaults
      /// for the language before SubscribeCode, so the seeding raises no params change.
      /// </summary>
      public StateCode(RCEState state, Code code, bool locked, bool readOnly) : base(state)
      {
        if (code is null)
          throw new ArgumentNullException(nameof(code));

        _locked = locked;
        _readOnly = readOnly;

        if (!code.HasDebugControls)
          code.DebugControls = state.DebugControls;

        Code = code;
        LastStoredStatus = Code.StoredStatus;

        SetCodeParamsFromServers();
        SubscribeCode();
      }

      public void SetReadOnly(bool readOnly) => _readOnly = readOnly;

      public void OverrideReadOnly(bool readOnly) => _overrideReadOnly = readOnly;

      public void SetLock(bool locked) => _locked = locked;

      public void OverrideLocked(bool locked) => _overrideLocked = locked;

      /// <summary>
      /// Clears with the handler detached, so clearing does not call back into the state; callers
      /// set the locked-contexts flag themselves.
      /// </summary>
      public void ResetLockedContexts()
      {
        LockedContexts.CollectionChanged -= OnCodeDebuggerLockedContextsChanged;
        LockedContexts.Clear();
        LockedContexts.CollectionChanged += OnCodeDebuggerLockedContextsChanged;
      }

      public void SetAsDependencyOf(Guid id) => DependencyOf = id;

      /// <summary>
      /// Tries to apply the project first; unapplying runs only when applying reports false.
      /// </summary>
      public bool TryUpdateProject(IProject project)
      {
        return TrySetProject(project) || TryUnSetProject(project);
      }

      /// <summary>
      /// For a code the project contains, the result is true for any non-null project because
      /// changed starts true; inputs come from the project's server and libraries from the project.
      /// For other codes, if a project library holds the code, its text references become that
      /// library's other codes; otherwise false.
      /// </summary>
      public bool TrySetProject(IProject project)
      {
        bool changed = true;
        if (project is null)
          return false;

        if (project.ContainsCode(Code))
        {
          return changed | TrySetCodeParams(project) | TrySetCodeLibraries(project);
        }

        return project.Libraries.TryFindLibrary(Code, out var library) && TrySetCodeTextReferences(library);
      }

      public bool TryUnSetProject(IProject project)
      {
        bool changed = true;

        if (project is null)
          return false;

        if (project.ContainsCode(Code))
        {
          return changed | TryUnSetCodeParams(project) | TryUnSetCodeLibraries(project);
        }

        return project.Libraries.TryFindLibrary(Code, out var library) && TryUnSetCodeTextReferences(library);
      }

      private bool TrySetCodeParams(IProject project)
      {
        // The params handler is detached while inputs are replaced, so the replacement does not
        // fire TriggerParamsChange; callers request the diagnostics reset instead.
        Code.Inputs.Changed -= OnCodeParamsChanged;
        Code.Inputs.Set(project.Server.GetArguments(Code.Language.Id));
        Code.Inputs.Changed += OnCodeParamsChanged;

        return true;
      }

      private bool TrySetCodeLibraries(IProject project)
      {
        Code.Libraries.Set(project.Libraries);
        return true;
      }

      private bool TrySetCodeTextReferences(ILanguageLibrary library)
      {
        // The lambda returns null for the code itself, which OfType<SourceCode> drops; entries
        // that are not SourceCode are wrapped in a new SourceCode.
        Code.Text.References.Set(
          library.GetCodes().Select(c =>
          {
            // Ignore self reference.
            if (c.Uri == Code.Uri)
              return null;

            if (c is not SourceCode source)
              return new SourceCode(c);

            return source;
          }).OfType<SourceCode>()
        );

        return true;
      }

      private bool TryUnSetCodeParams(IProject project)
      {
        Code.Inputs.Changed -= OnCodeParamsChanged;
        // Back to the project servers' defaults for the language, with the handler detached as in
        // TrySetCodeParams.
        Code.Inputs.Set(RhinoCode.ProjectServers.GetArguments(Code.Language.Id));
        Code.Inputs.Changed += OnCodeParamsChanged;

        return true;
      }

      private bool TryUnSetCodeLibraries(IProject project)
      {
        Code.Libraries.Set(Array.Empty<ILanguageLibrary>());

        return true;
      }

      private bool TryUnSetCodeTextReferences(ILanguageLibrary library)
      {
        Code.Text.References.Clear();

        return true;
      }

      private void SetCodeParamsFromServers()
      {
        // Add, not Set: the defaults are appended to whatever inputs the code already carries.
        Code.Inputs.Add(RhinoCode.ProjectServers.GetArguments(Code.Language.Id));
      }

      /// <summary>
      /// Storage, debug controls and profiler are optional and subscribed only if present; their
      /// Set events move the subscription when they are swapped. UnsubscribeCode mirrors this list
      /// and must be kept in step with it.
      /// </summary>
      private void SubscribeCode()
      {
        Code.StorageSet += OnCodeStorageSet;
        Code.Diagnostics.Changed += OnCodeDiagsChanged;
        Code.Text.Changed += OnCodeEdited;
        Code.Text.ReadOnlySet += OnCodeEditedReadOnly;
        Code.Inputs.Changed += OnCodeParamsChanged;
        Code.Outputs.Changed += OnCodeParamsChanged;
        if (Code.HasStorage)
          SubscribeCodeStorage(Code.Storage);

        Code.DebugControlsSet += OnCodeDebuggerControlsSet;
        if (Code.HasDebugControls)
          SubscribeCodeDebuggerControls(Code.DebugControls!);

        Code.ProfilerSet += OnCodeProfilerSet;
        if (Code.HasProfiler)
          SubscribeCodeProfiler(Code.Profiler);

        Code.EnvironSet += OnCodeEnvironSet;
      }

      private void SubscribeCodeStorage(IStorage storage)
      {
        storage.Changed += OnCodeStorageChanged;
        // Storage events are switched on after the handler is attached; UnsubscribeCodeStorage
        // switches them off before detaching.
        storage.Events = true;
      }

      private void SubscribeCodeDebuggerControls(IDebugControls controls)
      {
        controls.Attached += OnCodeDebuggerControlsAttached;
        controls.Detached += OnCodeDebuggerControlsDetached;
        controls.Paused += OnCodeDebuggerControlsPaused;
        controls.Continued += OnCodeDebuggerControlsChanged;
        controls.SteppedOver += OnCodeDebuggerControlsChanged;
        controls.SteppedIn += OnCodeDebuggerControlsChanged;
        controls.SteppedOut += OnCodeDebuggerControlsChanged;
        controls.Resetted += OnCodeDebuggerControlsResetted;
        controls.Breakpoints.Changed += OnCodeDebuggerBreakpointsChanged;
        controls.Expressions.Changed += OnCodeDebuggerExpressionsChanged;
        // The locked-contexts handler is tied to the debug-controls subscription, so swapping
        // controls detaches and reattaches it.
        LockedContexts.CollectionChanged += OnCodeDebuggerLockedContextsChanged;
      }

      private void SubscribeCodeProfiler(IProfiler profiler)
      {
        profiler.Attached += OnCodeProfilerAttached;
        profiler.Detached += OnCodeProfilerDetached;
        profiler.Resetted += OnCodeProfilerReset;
      }

      private void UnsubscribeCode()
      {
        Code.StorageSet -= OnCodeStorageSet;
        Code.Diagnostics.Changed -= OnCodeDiagsChanged;
        Code.Text.Changed -= OnCodeEdited;
        Code.Text.ReadOnlySet -= OnCodeEditedReadOnly;
        Code.Inputs.Changed -= OnCodeParamsChanged;
        Code.Outputs.Changed -= OnCodeParamsChanged;
        if (Code.HasStorage)
          UnsubscribeCodeStorage(Code.Storage);

        Code.DebugControlsSet -= OnCodeDebuggerControlsSet;
        if (Code.HasDebugControls)
          UnsubscribeCodeDebuggerControls(Code.DebugControls!);

        Code.ProfilerSet -= OnCodeProfilerSet;
        if (Code.HasProfiler)
          UnsubscribeCodeProfiler(Code.Profiler);

        Code.EnvironSet -= OnCodeEnvironSet;
      }

      private void UnsubscribeCodeStorage(IStorage storage)
      {
        storage.Events = false;
        storage.Changed -= OnCodeStorageChanged;
      }

      private void UnsubscribeCodeDebuggerControls(IDebugControls controls)
      {
        controls.Attached -= OnCodeDebuggerControlsAttached;
        controls.Detached -= OnCodeDebuggerControlsDetached;
        controls.Paused -= OnCodeDebuggerControlsPaused;
        controls.Continued -= OnCodeDebuggerControlsChanged;
        controls.SteppedOver -= OnCodeDebuggerControlsChanged;
        controls.SteppedIn -= OnCodeDebuggerControlsChanged;
        controls.SteppedOut -= OnCodeDebuggerControlsChanged;
        controls.Resetted -= OnCodeDebuggerControlsResetted;
        controls.Breakpoints.Changed -= OnCodeDebuggerBreakpointsChanged;
        controls.Expressions.Changed -= OnCodeDebuggerExpressionsChanged;
        LockedContexts.CollectionChanged -= OnCodeDebuggerLockedContextsChanged;
      }

      private void UnsubscribeCodeProfiler(IProfiler profiler)
      {
        profiler.Attached -= OnCodeProfilerAttached;
        profiler.Detached -= OnCodeProfilerDetached;
        profiler.Resetted -= OnCodeProfilerReset;
      }

      /// <summary>
      /// Refreshes LastStoredStatus before forwarding, so listeners read the save status after the
      /// edit.
      /// </summary>
      private void OnCodeEdited(Code _1, Code.TextChangedArgs _2)
      {
        LastStoredStatus = Code.StoredStatus;
        m_state.TriggerTextChange(this);
      }

      private void OnCodeEditedReadOnly(Code code, Code.TextReadOnlySetEventArgs args)
      {
        m_state.TriggerReadOnlyChange(this);
      }

      private void OnCodeParamsChanged(Code _)
      {
        LastStoredStatus = Code.StoredStatus;
        m_state.TriggerParamsChange(this);
      }

      private void OnCodeDiagsChanged(Code _)
      {
        LastStoredStatus = Code.StoredStatus;
        m_state.TriggerDiagnosticsChange(this);
      }

      /// <summary>
      /// Moves the storage subscription from the previous storage to the new one, if any, before
      /// publishing.
      /// </summary>
      private void OnCodeStorageSet(Code code, Code.CodeStorageSetEventArgs e)
      {
        if (e.Previous is IStorage previous)
          UnsubscribeCodeStorage(previous);

        if (code.HasStorage)
          SubscribeCodeStorage(code.Storage);

        LastStoredStatus = Code.StoredStatus;
        m_state.TriggerStorageChange(this);
      }

      private void OnCodeStorageChanged(IStorage _, StorageChangedEventArgs e)
      {
        LastStoredStatus = Code.StoredStatus;
        // ReadOnlyChange goes to the read-only trigger; property, creation, unset and deactivation
        // changes go to the storage trigger. Rename first repoints breakpoints at the new Uri,
        // then reloads; Load only reloads. Other kinds are ignored.
        switch (e.Kind)
        {
          case StorageChangeKind.ReadOnlyChange:
            m_state.TriggerReadOnlyChange(this);
            break;
          case StorageChangeKind.PropertyUpdate:
          case StorageChangeKind.Creation:
          case StorageChangeKind.Unset:
          case StorageChangeKind.Deactivate:
            m_state.TriggerStorageChange(this);
            break;
          case StorageChangeKind.Rename:
            if (e is StorageRenamedEventArgs renamedEventArgs)
              Code.DebugControls?.Breakpoints.UpdateReferences(renamedEventArgs.Uri, Code);

            Code.TryLoad();
            break;
          case StorageChangeKind.Load:
            Code.TryLoad();
            break;
          default:
            // We don't listen to the ReferenceUriChange. We manage our code reference logic.
            break;
        }
      }

      /// <summary>
      /// Swapped debug controls get the handlers moved over, and a debugger Reset is published.
      /// </summary>
      private void OnCodeDebuggerControlsSet(Code code, Code.DebugControlsSetEventArgs e)
      {
        if (e.Previous is IDebugControls previous)
          UnsubscribeCodeDebuggerControls(previous);

        if (Code.HasDebugControls)
          SubscribeCodeDebuggerControls(code.DebugControls!);

        m_state.TriggerDebuggerChange(this, DebuggerStateChange.Reset);
      }

      private void OnCodeDebuggerControlsAttached(Guid id, IExecTracer _)
      {
        // Codes sharing one set of debug controls all receive Attached; the id check marks only
        // the target, and the others set their flag to false.
        IsAttached = id == Code.Id;
        if (IsAttached)
          m_state.TriggerDebuggerAttached(this);
      }

      private void OnCodeDebuggerControlsDetached(IExecTracer _)
      {
        if (IsAttached)
        {
          IsAttached = false;
          m_state.TriggerDebuggerDetached(this);
        }
      }

      private void OnCodeDebuggerControlsChanged(IDebugControls _)
      {
        if (IsAttached)
          m_state.TriggerDebuggerChange(this, DebuggerStateChange.Changed);
      }

      private void OnCodeDebuggerControlsPaused(IDebugControls controls)
      {
        // Only the attached code reacts, passing the current thread's current frame to
        // TriggerDebuggerPaused.
        if (IsAttached)
          m_state.TriggerDebuggerPaused(this, controls.Results.CurrentThread.CurrentFrame);
      }

      /// <summary>
      /// Reset events pass through regardless of IsAttached.
      /// </summary>
      private void OnCodeDebuggerControlsResetted(IDebugControls _)
      {
        m_state.TriggerDebuggerChange(this, DebuggerStateChange.Reset);
      }

      private void OnCodeDebuggerBreakpointsChanged(DebugBreakpointSet _)
      {
        m_state.TriggerDebuggerBreakpointsChange(this);
      }

      private void OnCodeDebuggerExpressionsChanged(DebugExpressionSet _)
      {
        m_state.TriggerDebuggerExpressionsChange(this);
      }

      private void OnCodeDebuggerLockedContextsChanged(object? sender, NotifyCollectionChangedEventArgs e)
      {
        m_state.TriggerDebuggerLockedContextsChange(this);
      }

      /// <summary>
      /// Only moves the subscription; unlike a debug-controls swap, a profiler swap publishes
      /// nothing.
      /// </summary>
      private void OnCodeProfilerSet(Code code, Code.ProfilerSetEventArgs e)
      {
        if (e.Previous is IProfiler previous)
          UnsubscribeCodeProfiler(previous);

        if (Code.HasProfiler)
          SubscribeCodeProfiler(code.Profiler);
      }

      private void OnCodeProfilerAttached(Guid id, IExecTracer _)
      {
        // Same id check as the debugger attach, writing the shared IsAttached flag.
        IsAttached = id == Code.Id;
        if (IsAttached)
          m_state.TriggerProfilerAttached(this);
      }

      /// <summary>
      /// As with the debugger, only the attached StateCode reacts to Detached, so the profiled code
      /// is the one whose execution ends.
      /// </summary>
      private void OnCodeProfilerDetached(IExecTracer _)
      {
        if (IsAttached)
        {
          IsAttached = false;
          m_state.TriggerProfilerDetached(this);
        }
      }

      private void OnCodeProfilerReset(IProfiler _)
      {
        m_state.TriggerProfilerChange(this, ProfilerStateChange.Reset);
      }

      private void OnCodeEnvironSet(Code code, Code.EnvironSetEventArgs args)
      {
        m_state.TriggerEnvironChange(this);
      }

      public static bool operator !=(StateCode? left, StateCode? right)
      {
        return !(left == right);
      }

      /// <summary>
      /// Equality follows the wrapped Code's == operator and the hash its GetHashCode, so List
      /// lookups such as IndexOf on _codeStates match by code.
      /// </summary>
      public static bool operator ==(StateCode? left, StateCode? right)
      {
        if (left is null)
        {
          if (right is null)
            return true;

          return false;
        }

        return left.Equals(right);
      }

      public bool Equals(StateCode? other)
      {
        if (other is null)
          return false;

        return Code == other.Code;
      }

      public override bool Equals(object? obj)
      {
        if (ReferenceEquals(this, obj))
          return true;

        return Equals(obj as StateCode);
      }

      public override int GetHashCode() => Code.GetHashCode();

      public bool IsDisposed { get; private set; }

      /// <summary>
      /// Guarded by IsDisposed so a second call does nothing; stops any debugging of the code,
      /// detaches every handler and expires the code's cache.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
        if (disposing && !IsDisposed)
        {
          Code.DebugControls?.Stop();
          IsDisposed = true;

          UnsubscribeCode();

          Code.ExpireCache();
        }

        base.Dispose(disposing);
      }
    }

    /// <summary>
    /// Wraps the active project: registers a valid publisher, loads resource assemblies on creation
    /// and whenever a resource changes, and forwards project, library, resource and storage events
    /// to the owning RCEState.
    /// </summary>
    private sealed class StateProject : StateObject<IProject>, IEquatable<StateProject>, IStateProject
    {
      private bool _overrideReadOnly;

      /// <summary>
      /// &amp;&amp; binds tighter than ||: read-only when stored in a read-only storage, or when
      /// the override is set.
      /// </summary>
      public bool ReadOnly => Project.HasStorage && Project.Storage.IsReadOnly || _overrideReadOnly;

      public IProject Project { get; private set; }

      public StorageStatus LastStoredStatus { get; private set; } = StorageStatus.Saved;

      public StateProject(RCEState state, IProject project) : base(state)
      {
        if (project is null)
          throw new ArgumentNullException(nameof(project));

        Project = project;

        if (project.Identity.Publisher.IsValid)
          RCE.Publishers.Register(project.Identity.Publisher);

        LastStoredStatus = project.StoredStatus;
        SubscribeProject();

        foreach (var resource in Project.Resources)
          resource.TryLoadAssembly(out _);
      }

      public void OverrideReadOnly(bool readOnly) => _overrideReadOnly = readOnly;

      /// <summary>
      /// These loops use |=, which calls the method each time, so every open code is updated even
      /// after one reports a change.
      /// </summary>
      public bool TryUpdateCodeProjects()
      {
        var result = false;
        foreach (var state in m_state._codeStates)
          result |= state.TryUpdateProject(Project);

        return result;
      }

      public bool TrySetCodeProjects()
      {
        var result = false;
        foreach (var state in m_state._codeStates)
          result |= state.TrySetProject(Project);

        return result;
      }

      public bool TryUnSetCodeProjects()
      {
        var result = false;
        foreach (var state in m_state._codeStates)
          result |= state.TryUnSetProject(Project);

        return result;
      }

      private void SubscribeProject()
      {
        Project.Changed += OnProjectChanged;
        Project.LibrariesSet += OnProjectLibrariesSet;
        Project.ResourcesSet += OnProjectResourcesSet;
        Project.StorageSet += OnProjectStorageSet;

        SubscribeProjectLibraries(Project.Libraries);
        SubscribeProjectResources(Project.Resources);
        if (Project.HasStorage)
          SubscribeProjectStorage(Project.Storage);
      }

      private void SubscribeProjectLibraries(ProjectLibraries libraries)
      {
        libraries.Changed += OnProjectLibrariesChanged;
        // Library events are filtered to include modified libraries before they are switched on.
        libraries.EventsFilter = LibraryEventFilter.IncludeLibrariesModified;
        libraries.Events = true;
      }

      private void SubscribeProjectResources(ProjectResources resources)
      {
        resources.Changed += OnProjectResourcesChanged;
      }

      private void SubscribeProjectStorage(IStorage storage)
      {
        storage.Changed += OnProjectStorageChanged;
        storage.Events = true;
      }

      private void UnsubscribeProject()
      {
        Project.Changed -= OnProjectChanged;
        Project.LibrariesSet -= OnProjectLibrariesSet;
        Project.ResourcesSet -= OnProjectResourcesSet;
        Project.StorageSet -= OnProjectStorageSet;

        UnsubscribeProjectLibraries(Project.Libraries);
        UnsubscribeProjectResources(Project.Resources);
        if (Project.HasStorage)
          UnsubscribeProjectStorage(Project.Storage);
      }

      private void UnsubscribeProjectLibraries(ProjectLibraries libraries)
      {
        libraries.Changed -= OnProjectLibrariesChanged;
        libraries.Events = false;
      }

      private void UnsubscribeProjectResources(ProjectResources resources)
      {
        resources.Changed -= OnProjectResourcesChanged;
      }

      private void UnsubscribeProjectStorage(IStorage storage)
      {
        storage.Events = false;
        storage.Changed -= OnProjectStorageChanged;
      }

      private void OnProjectChanged(ILibrary library)
      {
        LastStoredStatus = Project.StoredStatus;
        m_state.TriggerProjectChange(this);
      }

      private void OnProjectLibrariesChanged(ProjectLibraries _1, ProjectLibrariesChangedEventArgs _2)
      {
        LastStoredStatus = Project.StoredStatus;
        m_state.TriggerProjectLibrariesChange(this);
      }

      private void OnProjectResourcesChanged(ProjectResources _1, ProjectResourcesChangedEventArgs args)
      {
        LastStoredStatus = Project.StoredStatus;
        args.Resource.TryLoadAssembly(out _);

        m_state.TriggerProjectResourcesChange(this);
      }

      private void OnProjectLibrariesSet(IProject project, ProjectLibrariesSetEventArgs e)
      {
        // Replaced libraries get the handlers moved to the new collection before the change is
        // published; OnProjectResourcesSet does the same for resources.
        if (e.Previous is ProjectLibraries previous)
          UnsubscribeProjectLibraries(previous);

        SubscribeProjectLibraries(project.Libraries);

        m_state.TriggerProjectLibrariesChange(this);
      }

      private void OnProjectResourcesSet(IProject project, ProjectResourcesSetEventArgs e)
      {
        if (e.Previous is ProjectResources previous)
          UnsubscribeProjectResources(previous);

        SubscribeProjectResources(project.Resources);

        m_state.TriggerProjectResourcesChange(this);
      }

      private void OnProjectStorageSet(IProject project, ProjectStorageSetEventArgs e)
      {
        if (e.Previous is IStorage previous)
          UnsubscribeProjectStorage(previous);

        if (project.HasStorage)
          SubscribeProjectStorage(project.Storage);

        LastStoredStatus = Project.StoredStatus;
        m_state.TriggerProjectStorageChange(this);
      }

      private void OnProjectStorageChanged(IStorage storage, StorageChangedEventArgs e)
      {
        LastStoredStatus = Project.StoredStatus;
        // Unset and Load act on the project instead of publishing: Unset calls TryUnstore and Load
        // reloads from this storage.
        switch (e.Kind)
        {
          case StorageChangeKind.ReadOnlyChange:
            m_state.TriggerProjectReadOnlyChange(this);
            break;
          case StorageChangeKind.PropertyUpdate:
          case StorageChangeKind.Creation:
            m_state.TriggerProjectStorageChange(this);
            break;
          case StorageChangeKind.Unset:
            Project.TryUnstore();
            break;
          case StorageChangeKind.Rename:
            m_state.TriggerProjectStorageChange(this);
            break;
          case StorageChangeKind.Load:
            Project.TryLoad(storage);
            break;
          default:
            // We don't listen to the ReferenceUriChange. We manage our code reference logic.
            break;
        }
      }

      public bool Equals(StateProject? other)
      {
        return false;
      }

      public static bool operator !=(StateProject? left, StateProject? right)
      {
        return !(left == right);
      }

      public static bool operator ==(StateProject? left, StateProject? right)
      {
        if (left is null)
        {
          if (right is null)
            return true;

          return false;
        }

        return left.Equals(right);
      }

      public override bool Equals(object? obj)
      {
        return Equals(obj as StateProject);
      }

      public override int GetHashCode() => Project.GetHashCode();

      public bool IsDisposed { get; private set; }

      protected override void Dispose(bool disposing)
      {
        if (disposing && !IsDisposed)
        {
          IsDisposed = true;

          UnsubscribeProject();
        }

        base.Dispose(disposing);
      }
    }

    /// <summary>
    /// Preview wrapper around a code or template: copies its id, inputs and outputs, so id checks
    /// against open codes see the source's id.
    /// </summary>
    private sealed class PreviewSource : SourceCode
    {
      /// <summary>
      /// Any exception from construction is swallowed and reported as false with a null result.
      /// </summary>
      public static bool TryCreate(ICode code, out PreviewSource? sourceCode)
      {
        sourceCode = null;

        try
        {
          sourceCode = new PreviewSource(code);
          return true;
        }
        catch
        {
          // ignored
        }

        return false;
      }

      private PreviewSource(ICode code) : base(code)
      {
        Id = code.Id;
        Inputs = code.Inputs;
        Outputs = code.Outputs;
      }

      /// <summary>
      /// Equal to another code with the same id, title and text; null is not equal.
      /// </summary>
      public override bool Equals(ICode other)
      {
        if (other is null) return false;
        if (Id != other.Id) return false;
        return this.EqualsTitle(other) && this.EqualsText(other);
      }
    }
  }
}
