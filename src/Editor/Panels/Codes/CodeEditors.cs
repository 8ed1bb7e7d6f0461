using MarkdownPreview = RhinoCodeEditor.Editor.Panels.Codes.Previews.MarkdownPreview;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
 
using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Editor.Controls;
using RhinoCodeEditor.Editor.Panels.Codes.Menus;
using RhinoCodeEditor.Editor.Panels.Codes.Previews;
using RhinoCodeEditor.Editor.Panels.Codes.Editors;
using Rhino.UI;
using Eto.Forms;
 
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Registry;
using Rhino.Runtime.Code.Document;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Servers;
using Rhino.Runtime.Code.Text;

namespace RhinoCodeEditor.Editor.Panels.Codes
{
    internal class CodeEditors : BaseRCEPanel, IOptionsControl, IStatedControl
    {
        /// <summary>
        /// The editor menu view.
        /// </summary>
        private readonly EditorContextMenu _editorMenu;

        /// <summary>
        /// Returns the active code editor.
        /// </summary>
        public ICodeEditContext ActiveEditContext { get; private set; } = null;
        
        /// <summary>
        /// Returns true if a code is actively being edited.
        /// </summary>
        public bool IsActive => ActiveEditContext is not null;

        /// <summary>
        /// Returns true if an editor/preview context is active.
        /// </summary>
        public bool IsPreviewContextActive => ActiveEditContext is IEditContextPreview;

        /// <summary>
        /// The default built in editors. More editors could be loaded as needed.
        /// There's no option to set preferred editors for specific languages
        /// and that's mostly because actual editors, even when they exist,
        /// are not yet mature.
        /// </summary>
        private static readonly Rhino.Runtime.Code.Editing.CodeEditor[] s_builtinEditors = new Rhino.Runtime.Code.Editing.CodeEditor[] { new MonacoEditor() };

        /// <summary>
        /// Default editor used to edit languages that have not a dedicated editor.
        /// </summary>
        public static Rhino.Runtime.Code.Editing.CodeEditor DefaultEditor { get; set; } = s_builtinEditors[0];
        
        public event EventHandler<EditorContextOpenCodeArgs> OpenedCode;
        public event EventHandler<EditorContextErrorExpandedArgs> ErrorExpanded;
        public event EventHandler EditContextChanged;

        /// <summary>
        /// The markdown previewer.
        /// </summary>
        private readonly MarkdownPreview _markdownPreview;
        
        /// <summary>
        /// The readonly code preview.
        /// </summary>
        private readonly CodePreview _codePreview;

        /// <summary>
        /// The web preview.
        /// </summary>
        private readonly HelpViewer _helpPreview;

        /// <summary>
        /// The code editors collection.
        /// </summary>
        private readonly List<ICodeEditContext> _editContexts;

        #region IOptionsControl

        OptionsScope IOptionsControl.OptionsScope => OptionsScope.App;

        void IOptionsControl.UpdateOptions(RCE rce)
        {
            UpdateOpenEditorOptions(rce);
            UpdateOpenEditorStyle(rce);
        }


        #endregion

        public CodeEditors(RCE rce)
        {
            _editorMenu = new EditorContextMenu(rce);
            _markdownPreview = new MarkdownPreview();
            _markdownPreview.OpenCode += OnOpenCode;
            _codePreview = new CodePreview();
            _helpPreview = new HelpViewer();
            _editContexts = new List<ICodeEditContext>();
        }

        #region IStatedControl

        StateScope IStatedControl.StateScope => StateScope.ActiveApp;

        void IStatedControl.UpdateState(RCE rce)
        {
            IState state = rce.ActiveState;
            IStateChange change = state.CurrentChange;
            // FindCode is given the id of the code in the current change. When that code is not
            // part of the active state, activeStateCode is null and every step guarded by
            // editorStateCodeExists is skipped.
            IStateCode activeStateCode = state.FindCode(change.Code.Id);
            bool editorStateCodeExists = activeStateCode is not null;

            // update editors.
            switch (state.CurrentState)
            {
                case EditorState.Initializing:
                case EditorState.Idling:
                    // When initializing or idling no code is being edited, so every edit context
                    // is disposed and the panel content is cleared.
                    RemoveEditors();
                    break;
                
                case EditorState.EditingCode:
                    {
                        // Editors are added and removed before notifications are checked, so a
                        // notification for a newly opened code can find its editor.
                        UpdateEditors(rce);

                        // if there's an active platform notification it probably derives from a normal run
                        // and it has to break the editor at the indicated position
                        if (change.ActiveNotificationChanged &&
                            state.HasNotification &&
                            TryFindEditorForNotif(state.ActiveNotification, out var editCtx, out var position, out var message))
                        {
                            SetExceptionBreak(editCtx, position, message);
                        }
                    }
                    break;

                case EditorState.PlayingCode:
                case EditorState.PlayingForeverCode:
                case EditorState.ProfilingCode:
                    {
                        // if there's an active platform notification it probably derives from a fatal error
                        // and it has to break the editor at the indicated position
                        if (change.ActiveNotificationChanged &&
                            state.HasNotification &&
                            state.ActiveNotification.NotificationKind == ControlTrayMessageKind.PlatformError &&
                            TryFindEditorForNotif(state.ActiveNotification, out var editCtx, out var position, out var message))
                        {
                            SetExceptionBreak(editCtx, position, message);
                        }
                    }
                    break;

                case EditorState.DebuggingCode:
                    {
                        // Editors are synced first so FindEditor below can find an editor for code
                        // that was opened in the same change.
                        UpdateEditors(rce);

                        // break reset goes first than active exec frame change
                        // so the break occurs at the active code
                        if (editorStateCodeExists)
                        {
                            // The frame comes from the changed code but the editor is looked up by
                            // the id of the matching state code. Both refer to the same code
                            // because FindCode was given change.Code.Id.
                            ExecFrame frame = change.Code.DebuggerFrame;
                            if (frame is not null && frame != ExecFrame.Empty)
                            {
                                // code stopped execution
                                var frameCtx = FindEditor(activeStateCode.Code.Id);
                                if (frameCtx is not null)
                                {
                                    RhinoCode.Logger.Info($"Breaking on code {frame.Reference}");
                                    _ = SetBreak(frameCtx, frame);
                                    // This break leaves the switch, so a platform error
                                    // notification is not checked once a debugger frame has been
                                    // shown. The search, exec frame and code change steps after
                                    // the switch still run.
                                    break;
                                }
                            }
                        }

                        // if it has a platform error notification it breaks the editor at the indicated position
                        if (change.ActiveNotificationChanged &&
                            state.HasNotification &&
                            state.ActiveNotification.NotificationKind == ControlTrayMessageKind.PlatformError &&
                            TryFindEditorForNotif(state.ActiveNotification, out var editCtx, out var position, out var message))
                        {
                            SetExceptionBreak(editCtx, position, message);
                        }
                    }
                    break;
            }

            // update reset search criteria
            if (change.SearchCriteriaChanged && change.SearchCriteriaReset)
            {
                // A reset search criteria is pushed to every open editor so stale highlights are
                // replaced.
                foreach (var stateCode in state.Codes)
                {
                    var editCtx = FindEditor(stateCode.Code.Id);
                    if (editCtx is not null)
                    {
                        var criteria = state.ActiveSearchCriteria.ToSearchCriteria();
                        editCtx.Find(criteria);
                    }
                }
            }

            // break when active frame is set to occur when active code changes
            if (change.ActiveExecFrameChanged)
            {
                var frame = state.ActiveExecFrame;
                if (frame is not null)
                {
                    var code = state.FindCode(frame.Reference)?.Code;
                    if (code is not null)
                    {
                        var editCtx = FindEditor(code.Id);
                        if (editCtx is not null)
                        {
                            // Exception frames show an exception break with its message. Any other
                            // frame only moves the caret to the frame position.
                            if (frame.Event == ExecEvent.Exception)
                            {
                                SetExceptionBreak(editCtx, frame.Reference.Position, frame.Exception.Message);
                            }
                            else
                            {
                                editCtx.Goto(frame.Reference.Position);
                            }
                        }
                    }
                }
            }

            // goto when active reference changes - generally error from translation
            if (change.ActiveReferenceChanged)
            {
                var activeReference = state.ActiveReference;
                if (activeReference is not null)
                {
                    var code = state.FindCode(activeReference)?.Code;
                    if (code is not null)
                    {
                        var editCtx = FindEditor(code.Id);
                        if (editCtx is not null)
                        {
                            editCtx.Goto(activeReference.Position);
                        }
                    }
                }
            }

            // update code changes
            if (change.Code.AnyChanges())
            {
                // update read-only
                if (change.Code.ReadonlyChanged)
                {
                    if (editorStateCodeExists)
                    {
                        var editCtx = FindEditor(activeStateCode.Code.Id);
                        if (editCtx is not null)
                        {
                            editCtx.SetReadOnly(activeStateCode.ReadOnly);
                        }
                    }
                }

                // update dependents. Update all codes. Two options:
                // one, IStateChange could expose the added and removed code dependents
                // and only those changed are updated (remove all and add back).
                // two, update all codes that have edit contexts opened as they might
                // be dependents.
                if (change.Code.DependentsChanged)
                {
                    // Every open editor is refreshed because any of them might be a dependent. A
                    // code with no open editor is skipped.
                    foreach (var stateCode in state.Codes)
                    {
                        var editCtx = FindEditor(stateCode.Code.Id);
                        if (editCtx is not null)
                        {
                            editCtx.SetReadOnly(stateCode.ReadOnly);
                        }
                    }
                }

                // unset break on text or params change
                if (change.Code.ParamsChanged ||
                    change.Code.TextChanged ||
                    DebuggerStateChange.Detached == change.Code.DebuggerChange)
                {
                    // Any break marker is cleared after an edit or a debugger detach, because the
                    // marked position may no longer match the text or a live frame.
                    _ = UnsetBreak();
                }

                // diagnose code on update
                if (change.Code.DiagnosticsReset)
                {
                    if (editorStateCodeExists)
                    {
                        var editCtx = FindEditor(activeStateCode.Code.Id);
                        if (editCtx is not null)
                        {
                            editCtx.Diagnose();
                            // Returning here skips the loop below, so when the changed code has an
                            // open editor only that editor is diagnosed; every open editor is
                            // diagnosed only when it has none.
                            return;
                        }
                    }

                    foreach (var editCtx in _editContexts)
                    {
                        editCtx.Diagnose();
                    }
                }
            }
        }

        public override void UpdateStyle(RCE rce)
        {
            UpdateOpenEditorStyle(rce);
            _editorMenu.UpdateTheme();
            _helpPreview.UpdateTheme();
        }

        #endregion

        #region Break

        /// <summary>
        /// Used to specify the breaking context when activating the active edit context.
        /// </summary>
        private ICodeEditContext _breakingCtx = null;

        /// <summary>
        /// A frame with an exception event gets an exception break. A non-empty frame gets a normal
        /// break at its position, and the empty frame clears the break in this editor.
        /// </summary>
        private Task SetBreak(ICodeEditContext editCtx, ExecFrame frame)
        {
            if (frame.Event == ExecEvent.Exception)
            {
                return SetExceptionBreak(editCtx, frame.Reference.Position, frame.Exception.Message);
            }

            if (frame != ExecFrame.Empty)
            {
                return SetBreak(editCtx, frame.Reference.Position);
            }
            return editCtx.ClearBreak();
        }

        /// <summary>
        /// The previous break is cleared before the new one is set, so at most one editor, held in
        /// _breakingCtx, shows a break at a time.
        /// </summary>
        private async Task SetExceptionBreak(ICodeEditContext editCtx, TextPosition position, string message)
        {
            // unset current break
            await UnsetBreak();

            await editCtx.BreakWithException(position, message, string.Empty);
            _breakingCtx = editCtx;
        }

        private async Task SetBreak(ICodeEditContext editCtx, TextPosition position)
        {
            // unset current break
            await UnsetBreak();

            await editCtx.Break(position);
            _breakingCtx = editCtx;
        }

        /// <summary>
        /// This clears the given editor and then the one recorded in _breakingCtx, so both are
        /// cleared even when they differ.
        /// </summary>
        private async Task UnsetBreak(ICodeEditContext editCtx)
        {
            await (editCtx?.ClearBreak() ?? Task.CompletedTask);
            await UnsetBreak();
        }

        private async Task UnsetBreak()
        {
            // A null _breakingCtx awaits a completed task, so calling this with no active break
            // does nothing.
            await (_breakingCtx?.ClearBreak() ?? Task.CompletedTask);
            _breakingCtx = null;
        }

        #endregion

        /// <summary>
        /// Returns true if code is being edited.
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public bool IsEditing(Code code)
        {
            var editCtx = FindEditor(code.Id);
            if (editCtx is not null)
            {
                // if it is preview then it must be in edit mode
                return editCtx is not IEditContextPreview previewCtx || previewCtx.IsEditing;
            }
            return false;
        }

        /// <summary>
        /// Previews the code.
        /// Library entries show their help page, markdown is rendered
        /// and other codes are shown in the read-only code preview.
        /// If null, shows the active edit context.
        /// </summary>
        /// <param name="icode"></param>
        public void Preview(ICode icode)
        {
            // Library entries show their help page; a null card passes a null URL to the browser.
            if (icode is EditorLibraryEntry e)
            {
                // only code library entry is supported
                _helpPreview.Browse(e.Card?.HelpURL);
                Content = _helpPreview;
            }
            else if (icode is not null)
            {
                // render the text or code
                if (LanguageSpec.Markdown.Matches(icode.LanguageSpec))
                {
                    _markdownPreview.Render(icode.Text);
                    Content = _markdownPreview;
                }
                else
                {
                    _codePreview.Preview(icode);
                    Content = _codePreview;
                }

            }
            else if (ActiveEditContext is not null)
            {
                // show edit context and refocus editor
                SwapEditor(ActiveEditContext.Code.Id);
            }
        }

        public void Refresh()
        {
        }

        private void UpdateEditors(RCE rce)
        {
            IState state = rce.ActiveState;
            IStateChange change = state.CurrentChange;

            // remove closed code editors
            foreach (var sc in change.RemovedCodes)
            {
                RemoveEditor(sc.Code.Id);
            }

            // now add new editors
            var editorTheme = rce.ActiveOptions.GetEditorTheme();
            // Both sides are cast so the comparison uses TextSearchCriteria equality. Only a
            // criteria that differs from None is re-applied to new editors.
            bool hasEditorSearchCriteria = (TextSearchCriteria)state.ActiveSearchCriteria != (TextSearchCriteria)SearchTrayCriteria.None;
            foreach (var sc in change.AddedCodes)
            {
                // A failure to open one editor is logged and reported, and the remaining added
                // codes are still opened.
                try
                {
                    var editCtx = CreateEditor(sc, rce.ActiveOptions.GetEditorOptions(sc.Code.Language.Id), editorTheme);

                    // search criteria is propagated to active edit controls.
                    // this is done because search is done over existing RC code editors.
                    // reloading editor results in a new editor without a search criteria
                    // so it has to be set again to each new editor context.
                    if (hasEditorSearchCriteria)
                    {
                        var criteria = state.ActiveSearchCriteria.ToSearchCriteria();
                        editCtx.Find(criteria);
                    }

                    editCtx.Diagnose();
                }
                catch (Exception ex)
                {
                    RhinoCode.Logger.Error($"Error opening editor | {ex}");
                    rce.NotifyError(Rhino.UI.Localization.LocalizeString("Error opening editor", 322));
                }
            }

            // set active editor
            var activeCode = state.ActiveCode?.Code;
            // The editor is focused only when the active code changed. Adding editors alone leaves
            // the last created editor as content, because CreateEditor makes each new editor
            // active.
            if (activeCode is not null && change.ActiveCodeChanged)
            {
                FocusEditor(activeCode.Id);
            }
        }

        /// <summary>
        /// Update all (lang-dependent) open code editors with new options.
        /// </summary>
        /// <param name="rce"></param>
        private void UpdateOpenEditorOptions(RCE rce)
        {
            IState state = rce.ActiveState;

            // The HashSet drops duplicate ids, and OfType drops codes that the state no longer
            // knows, so a missing code is skipped instead of giving a null.
            var ids = new HashSet<Guid>(_editContexts.Select(c => c.Code.Id));
            foreach (var stateCode in ids.Select(cid => state.FindCode(cid)).OfType<IStateCode>())
            {
                var editCtx = FindEditor(stateCode.Code.Id);
                if (editCtx is not null)
                {
                    editCtx.SetOptions(rce.ActiveOptions.GetEditorOptions(stateCode.Code.Language.Id));
                }
            }
        }

        /// <summary>
        /// Update all (global) open code editors with new style.
        /// </summary>
        /// <param name="rce"></param>
        private void UpdateOpenEditorStyle(RCE rce)
        {
            IState state = rce.ActiveState;

            var theme = rce.ActiveOptions.GetEditorTheme();
            var ids = new HashSet<Guid>(_editContexts.Select(c => c.Code.Id));
            foreach (var stateCode in ids.Select(cid => state.FindCode(cid)).OfType<IStateCode>())
            {
                var editCtx = FindEditor(stateCode.Code.Id);
                if (editCtx is not null)
                {
                    ((IEditContext)editCtx).SetTheme(theme);
                }
            }

            _codePreview.UpdateTheme(theme);
        }

        /// <summary>
        /// Given a notification it looks for the appropriate editor and
        /// edit position.
        /// </summary>
        /// <param name="notification"></param>
        /// <param name="editCtx"></param>
        /// <param name="position"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        private bool TryFindEditorForNotif(Notification notification, out ICodeEditContext editCtx, out TextPosition position, out string message)
        {
            editCtx = null;
            position = null;
            message = null;

            // Only run errors with a non-empty reference that resolves to an open editor succeed.
            // The out values stay null otherwise.
            if (notification is RunErrorNotification runError &&
                runError.Reference != CodeReference.Empty)
            {
                var foundCtx = FindEditor(runError.Reference);
                if (foundCtx is not null)
                {
                    editCtx = foundCtx;
                    position = runError.Reference.Position;
                    message = runError.Message;
                    // A run error from a named context gets that name in front of the message, for
                    // example "Context: message".
                    if (runError.Context != ContextIdentity.Empty)
                    {
                        message = $"{runError.Context.Name}: {message}";
                    }
                    return true;
                }
            }

            return false;
        }

        private ICodeEditContext CreateEditor(IStateCode stateCode, EditorOptions options, EditorTheme theme)
        {
            // load editor
            ICodeEditContext editCtx = stateCode.Code.Edit<Control>(options, theme);
            // A language without its own editor falls back to DefaultEditor. With no default set
            // this throws, and UpdateEditors catches it and reports it.
            if (editCtx is null)
            {
                if (DefaultEditor is null)
                {
                    throw new Exception("Language does not provide an editor and there are no default editors set");
                }

                editCtx = DefaultEditor.Edit<Control>(stateCode.Code, options, theme);
            }

            // The context is registered before its widget becomes content, so FindEditor and
            // RemoveEditor see it at once.
            _editContexts.Add(editCtx);

            editCtx.ContextMenu += OnContextMenu;
            editCtx.OpenCode += OnOpenCode;
            editCtx.ErrorExpanded += OnErrorExpanded;

            editCtx.SetReadOnly(stateCode.ReadOnly);

            // assign the new editor to panel content
            ActiveEditContext = editCtx;
            // The newest editor becomes active and is shown as soon as it is created.
            Content = editCtx.GetWidget<Control>();

            return editCtx;
        }

        /// <summary>
        /// Looks for an edit context with the given code.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private ICodeEditContext FindEditor(Guid id)
        {
            // Guid.Empty never matches an editor, so unknown ids return null without a search.
            if (id == Guid.Empty)
            {
                return null;
            }

            var edit = _editContexts.FirstOrDefault(c => c.Code.Id == id);
            if (edit is not null)
            {
                return edit;
            }

            return null;
        }

        private ICodeEditContext FindEditor(CodeReference reference)
        {
            if (reference is null)
            {
                return null;
            }

            var edit = _editContexts.FirstOrDefault(c => reference.References(c.Code.Uri));
            if (edit is not null)
            {
                return edit;
            }

            return null;
        }


        private void RemoveEditors()
        {
            // The codes are copied to a list first because RemoveEditor changes _editContexts
            // while the loop runs.
            var codes = _editContexts.Select(cctx => cctx.Code).ToList();
            foreach (var code in codes)
            {
                RemoveEditor(code.Id);
            }
        }

        private bool RemoveEditor(Guid id)
        {
            var edit = _editContexts.FirstOrDefault(c => c.Code.Id == id);
            if (edit is not null)
            {
                if (ReferenceEquals(ActiveEditContext, edit))
                {
                    ActiveEditContext = null;
                }

                // The panel content is cleared only when the removed editor is the one on screen.
                // Other removals leave the visible editor in place.
                if (ReferenceEquals(Content, edit.GetWidget<Control>()))
                {
                    ActiveEditContext = null;
                    Content = null;
                }

                _editContexts.Remove(edit);
                // Handlers are detached before Dispose, so a disposed context can no longer raise
                // events on this panel.
                edit.ContextMenu -= OnContextMenu;
                edit.OpenCode -= OnOpenCode;
                edit.ErrorExpanded -= OnErrorExpanded;
                edit.Dispose();
                return true;
            }

            return false;
        }

        private void FocusEditor(Guid id)
        {
            // update view
            ICodeEditContext edit = ActiveEditContext;
            if (edit is not null)
            {
                // do not change active code if only changes
                // editor is opening and id edit will be found below.
                if (edit.Code.Id.Equals(id))
                {
                    // no editor change, just refocus widget.
                    if (!edit.GetWidget<Control>().HasFocus)
                    {
                        edit.GetWidget<Control>().Focus();
                    }

                    return;
                }
            }

            // editor changed, swap editors.
            SwapEditor(id);
        }

        /// <summary>
        /// Editor right-click menu.
        /// Maybe it should be only for editors, but right now it applies
        /// to all edit contexts as previews get one without
        /// print, find and such commands.
        /// </summary>

        private void OnContextMenu(EditorContextMenuEventArgs e)
        {
            _editorMenu.Show();
        }

        private void OnOpenCode(EditorContextOpenCodeArgs e)
        {
            OpenedCode?.Invoke(this, e);
        }

        private void OnErrorExpanded(EditorContextErrorExpandedArgs e)
        {
            ErrorExpanded?.Invoke(this, e);
        }

        private void SwapEditor(Guid id)
        {
            var edit = _editContexts.FirstOrDefault(c => c.Code.Id == id);
            if (edit is not null)
            {
                var control = edit.GetWidget<Control>();
                ActiveEditContext = edit;
                Content = control;
                // The widget is sized to the panel because a hidden widget may still hold an older
                // size.
                control.Size = Size;
                control.Focus();
                return;
            }
        }

        public void ShowEditContext()
        {
            // Switching modes applies only to preview contexts. Plain editors raise no
            // EditContextChanged.
            if (IsPreviewContextActive)
            {
                ((IEditContextPreview)ActiveEditContext).Edit();
                EditContextChanged?.Invoke(this, new EventArgs());
            }
        }

        public void ShowPreviewContext()
        {
            if (IsPreviewContextActive)
            {
                ((IEditContextPreview)ActiveEditContext).Preview();
                EditContextChanged?.Invoke(this, new EventArgs());
            }
        }

        public async Task Goto(Code code, TextPosition position)
        {
            if (FindEditor(code.Id) is ICodeEditContext editCtx)
            {
                await editCtx.Goto(position);
            }
        }

        public async Task<TextPosition> GetPosition(Code code)
        {
            if (FindEditor(code.Id) is ICodeEditContext editCtx)
            {
                return await editCtx.GetPosition();
            }
            // A code with no open editor returns TextPosition.None instead of throwing.
            return TextPosition.None;
        }

        public async Task<string> GetSelected(Code code)
        {
            if (FindEditor(code.Id) is ICodeEditContext editCtx)
            {
                return await editCtx.GetSelected();
            }
            // A code with no open editor returns an empty string.
            return string.Empty;
        }

        public async Task TransformSelectedToCase(Code code, TextCasing casing)
        {
            if (FindEditor(code.Id) is ICodeEditContext editCtx)
            {
                await editCtx.TransformSelectedToCase(casing);
            }
        }

        public async Task Find(Code code, SearchTrayCriteria criteria)
        {
            if (FindEditor(code.Id) is ICodeEditContext editCtx)
            {
                var searchCriteria = criteria.ToSearchCriteria();
                await editCtx.Find(searchCriteria);
            }
        }

        public async Task GotoFind(Code code, TextPosition position)
        {
            if (FindEditor(code.Id) is ICodeEditContext editCtx)
            {
                await editCtx.GotoFind(position);
            }
        }

        public async Task Break(Code code, ExecFrame frame)
        {
            if (FindEditor(code.Id) is ICodeEditContext editCtx)
            {
                await SetBreak(editCtx, frame);
            }
        }

        public async Task ClearBreak(Code code)
        {
            if (FindEditor(code.Id) is ICodeEditContext editCtx)
            {
                await UnsetBreak(editCtx);
            }
        }

        public async Task FoldAll(Code code)
        {
            if (FindEditor(code.Id) is ICodeEditContext editCtx)
            {
                await editCtx.FoldAll();
            }
        }

        public async Task UnfoldAll(Code code)
        {
            if (FindEditor(code.Id) is ICodeEditContext editCtx)
            {
                await editCtx.UnfoldAll();
            }
        }

        public async Task FoldLevel(Code code, int level)
        {
            if (FindEditor(code.Id) is ICodeEditContext editCtx)
            {
                await editCtx.FoldLevel(level);
            }
        }

        public async Task UnfoldLevel(Code code, int level)
        {
            if (FindEditor(code.Id) is ICodeEditContext editCtx)
            {
                await editCtx.UnfoldLevel(level);
            }
        }

        public async Task FoldRegions(Code code)
        {
            if (FindEditor(code.Id) is ICodeEditContext editCtx)
            {
                await editCtx.FoldRegions();
            }
        }

        public async Task UnfoldRegions(Code code)
        {
            if (FindEditor(code.Id) is ICodeEditContext editCtx)
            {
                await editCtx.UnfoldRegions();
            }
        }

        public async Task Format(Code code)
        {
            if (FindEditor(code.Id) is ICodeEditContext editCtx)
            {
                await editCtx.Format();
            }
        }

        public async Task Format(Code code, FormatOptions options)
        {
            if (FindEditor(code.Id) is ICodeEditContext editCtx)
            {
                await editCtx.Format(options);
            }
        }
        
        #region ICodeEditor

        public void CutSelected()
        {
            ActiveEditContext?.GetWidget<Ed.Eto.Ed>()?.Cut();
        }

        public void CopySelected()
        {
            ActiveEditContext?.GetWidget<Ed.Eto.Ed>()?.Copy();
        }

        public void PasteSelected()
        {
            ActiveEditContext?.GetWidget<Ed.Eto.Ed>()?.Paste();
        }

        public void SelectAll()
        {
            ActiveEditContext?.GetWidget<Ed.Eto.Ed>()?.SelectAll();
        }

        #endregion ICodeEditor

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The handler the constructor attached to the markdown preview is detached. Only the
                // code preview is disposed here.
                _markdownPreview.OpenCode -= OnOpenCode;
                _codePreview.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
