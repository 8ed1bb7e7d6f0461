/*
 * Wraps one RCE instance behind a public editor API, forwarding options, commands, code
 * management, browser libraries, terminal streams and messages to it. The static Open overloads
 * build a CodeEditor and call Show on it. The constructors that take scripts, URIs, templates or
 * Code objects all chain to the basic constructor and then add each resulting Code as locked and
 * not read-only. Window events from RCE are re-raised as this class's own events only after Show
 * or BeginEdit subscribes to them, and OnEditorClosed detaches them again. Outside
 * CodeEditorCommand objects are adapted through the nested CommandWrapper before they are bound or
 * offered in a picker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Eto.Forms;
using Eto.Drawing;

using Rhino.UI.Controls;
using Rhino.UI.Controls.TreeGalleryView;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Devices;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;

using RhinoCodeEditor.Commands;
using RhinoCodeEditor.Editor;
using RhinoCodeEditor.Editor.Commands;
using RhinoCodeEditor.Logger;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor
{
    public class CodeEditor
    {
        /// <summary>
        /// Carries the location read from the RCE at the moment its LocationChanged event fires.
        /// </summary>
        public sealed class MovedEventArgs : EventArgs
        {
            public Point Location { get; }
            public MovedEventArgs(Point location)
            {
                Location = location;

            }
        }

        /// <summary>
        /// Size is a Rectangle, not a Size, because OnEditorSizeChanged fills it with _rce.Bounds,
        /// so it holds position as well as dimensions.
        /// </summary>
        public sealed class ResizedEventArgs : EventArgs
        {
            public Rectangle Size { get; }

            public ResizedEventArgs(Rectangle size)
            {
                Size = size;
            }
        }

        /// <summary>
        /// Adapts a CodeEditorCommand to the BoundCommand type that RCE's command table accepts. ID
        /// and IconId are copied once in the constructor, while Title, ToolTip and Enabled are
        /// bound to the command's Title, Description and Enabled rather than copied. Both scopes
        /// are set to Any.
        /// </summary>
        private sealed class CommandWrapper : BoundCommand
        {
            private readonly CodeEditorCommand _command;
            public override OptionsScope OptionsScope { get; protected set; } = OptionsScope.Any;
            public sealed override StateScope StateScope { get; protected set; } = StateScope.Any;
            public CommandWrapper(CodeEditorCommand command)
            {
                // Throws ArgumentNullException for a null command; BindCommand(string, command)
                // and PromptPickCommandAsync pass their argument through unchecked, so they reach
                // this check.
                if (command == null)
                    throw new ArgumentNullException(nameof(command));

                _command = command;

                ID = _command.Id;
                IconId = _command.IconId;

                this.Bind(b => b.Title, command, c => c.Title);
                this.Bind(b => b.ToolTip, command, c => c.Description);
                this.Bind(b => b.Enabled, command, c => c.Enabled);
            }

            /// <summary>
            /// Runs the wrapped command's OnExecute with only the CommandArgs; the RCE argument is
            /// not passed on.
            /// </summary>
            public override Task ExecuteWithArgs(RCE rce, CommandArgs args)
            {
                return _command.OnExecute(args);
            }

            /// <summary>
            /// Option and state refreshes reach the wrapped command as parameterless notifications.
            /// </summary>
            public override void UpdateOptions(RCE rce)
            {
                _command.OnOptionsChanged();
            }

            public override void UpdateState(RCE rce)
            {
                _command.OnStateChanged();
            }
        }

        /// <summary>
        /// Static, so a single configuration object is shared by every CodeEditor in the process.
        /// </summary>
        public static CodeEditorConfigs Configs { get; private set; } = new CodeEditorConfigs();
        /// <summary>
        /// Every instance member forwards to this object; it is created in the basic constructor
        /// and never reassigned.
        /// </summary>
        private readonly RCE _rce;

        /// <summary>
        /// Shows the editor before returning it. The single-item overloads below wrap their
        /// argument in a one-element list to reuse the collection constructors.
        /// </summary>
        public static CodeEditor Open(Window owner, CodeEditorLaunchOptions options = null, LanguageRegistry.ILanguageLoadReporter reporter = null)
        {
            var edit = new CodeEditor(owner, options, reporter);

            edit.Show();

            return edit;
        }

        public static CodeEditor Open(Window owner, string script, CodeEditorLaunchOptions options = null, LanguageRegistry.ILanguageLoadReporter reporter = null)
        {
            var edit = new CodeEditor(owner, new List<string> { script }, options, reporter);

            edit.Show();

            return edit;
        }

        public static CodeEditor Open(Window owner, Uri codePath, CodeEditorLaunchOptions options = null, LanguageRegistry.ILanguageLoadReporter reporter = null)
        {
            var edit = new CodeEditor(owner, new List<Uri> { codePath }, options, reporter);

            edit.Show();

            return edit;
        }

        public static CodeEditor Open(Window owner, Template template, CodeEditorLaunchOptions options = null, LanguageRegistry.ILanguageLoadReporter reporter = null)
        {
            var edit = new CodeEditor(owner, new List<Template> { template }, options, reporter);

            edit.Show();

            return edit;
        }

        public static CodeEditor Open(Window owner, Code code, CodeEditorLaunchOptions options = null, LanguageRegistry.ILanguageLoadReporter reporter = null)
        {
            var edit = new CodeEditor(owner, new List<Code> { code }, options, reporter);

            edit.Show();

            return edit;
        }

        /// <summary>
        /// Every other constructor chains here, so the RCE exists before any AddCode call runs.
        /// Window events are not subscribed yet; that happens in Show or BeginEdit.
        /// </summary>
        public CodeEditor(Window owner, CodeEditorLaunchOptions options = null, LanguageRegistry.ILanguageLoadReporter reporter = null)
        {
            _rce = new RCE(owner, options, reporter);
        }

        /// <summary>
        /// Each script becomes a Code through RhinoCode.CreateCode, and null results are skipped.
        /// Unlike AddCode(string), there is no try/catch here, so a failure propagates out of the
        /// constructor.
        /// </summary>
        public CodeEditor(Window owner, IEnumerable<string> scripts, CodeEditorLaunchOptions options = null, LanguageRegistry.ILanguageLoadReporter reporter = null)
            : this(owner, options, reporter)
        {
            foreach (var script in scripts)
            {
                var code = RhinoCode.CreateCode(script);

                if (code != null)
                {
                    AddCode(code, true, false);
                }
            }
        }

        /// <summary>
        /// Same pattern as the script constructor, but each Code is created from a storage URI.
        /// </summary>
        public CodeEditor(Window owner, IEnumerable<Uri> codePaths, CodeEditorLaunchOptions options = null, LanguageRegistry.ILanguageLoadReporter reporter = null)
            : this(owner, options, reporter)
        {
            foreach (var codePath in codePaths)
            {
                var code = RhinoCode.CreateCode(codePath);

                if (code != null)
                {
                    AddCode(code, true, false);
                }
            }
        }

        /// <summary>
        /// Each template creates its own Code; null results are skipped.
        /// </summary>
        public CodeEditor(Window owner, IEnumerable<Template> templates, CodeEditorLaunchOptions options = null, LanguageRegistry.ILanguageLoadReporter reporter = null)
            : this(owner, options, reporter)
        {
            foreach (var template in templates)
            {
                var code = template.CreateCode();

                if (code != null)
                {
                    AddCode(code, true, false);
                }
            }
        }

        /// <summary>
        /// Codes are added as given, with no null filtering before ActiveState.AddCode.
        /// </summary>
        public CodeEditor(Window owner, IEnumerable<Code> codes, CodeEditorLaunchOptions options = null, LanguageRegistry.ILanguageLoadReporter reporter = null)
            : this(owner, options, reporter)
        {
            foreach (var code in codes)
            {
                AddCode(code, true, false);
            }
        }

        public EditorOptions GetEditingOptions()
        {
            return _rce.ActiveOptions.GetEditorOptions();
        }

        /// <summary>
        /// Returns the options for a specific language spec rather than the default ones.
        /// </summary>
        public EditorOptions GetEditingOptions(LanguageSpec languageSpec)
        {
            return _rce.ActiveOptions.GetEditorOptions(languageSpec);
        }

        public string Title
        {
            get => _rce.Title;
            set => _rce.Title = value;
        }

        public Window Owner => _rce.Owner;

        /// <summary>
        /// Stays true until the RCE is disposed, whatever its visibility, so a hidden or stowed
        /// editor still counts as active.
        /// </summary>
        public bool IsActive => !_rce.IsDisposed;
        public bool IsVisible => _rce.Visible;

        /// <summary>
        /// The getter pairs Location with ClientSize, so the size excludes the window frame.
        /// Setting Rectangle(100, 50, 800, 600) gives an 800×600 client area whose top-left is at
        /// (100, 50). Resized events report _rce.Bounds, not this value.
        /// </summary>
        public Rectangle Bounds
        {
            get => new Rectangle(_rce.Location, _rce.ClientSize);
            set
            {
                _rce.SetClientSize(value.Size);
                _rce.Location = value.TopLeft;
            }
        }

        public Screen Screen => _rce.Screen;

        /// <summary>
        /// These events fire only while SubscribeWindowEvents is in effect, which runs from Show or
        /// BeginEdit until the RCE closes.
        /// </summary>
        public event EventHandler<MovedEventArgs> Moved;
        public event EventHandler<ResizedEventArgs> Resized;

        public event EventHandler<EventArgs> GotFocus;
        public event EventHandler<EventArgs> LostFocus;

        /// <summary>
        /// Stowed relays RCE's HideOnClosed event; BeginEdit is the path that sets HideOnClose to
        /// true.
        /// </summary>
        public event EventHandler<EventArgs> Stowed;
        public event EventHandler<EventArgs> Closed;

        /// <summary>
        /// Show and BeginEdit call this only when the RCE is not yet loaded. Calling it twice
        /// without unsubscribing in between would attach each handler twice and raise every event
        /// twice.
        /// </summary>
        private void SubscribeWindowEvents()
        {
            _rce.LocationChanged += OnEditorLocationChanged;
            _rce.SizeChanged += OnEditorSizeChanged;

            _rce.GotFocus += OnEditorGotFocus;
            _rce.LostFocus += OnEditorLostFocus;

            _rce.HideOnClosed += OnEditorHideOnClosed;
            _rce.Closed += OnEditorClosed;
        }

        private void UnsubscribeWindowEvents()
        {
            _rce.LocationChanged -= OnEditorLocationChanged;
            _rce.SizeChanged -= OnEditorSizeChanged;

            _rce.GotFocus -= OnEditorGotFocus;
            _rce.LostFocus -= OnEditorLostFocus;

            _rce.HideOnClosed -= OnEditorHideOnClosed;
            _rce.Closed -= OnEditorClosed;
        }

        /// <summary>
        /// Builds fresh args from the current location on each change.
        /// </summary>
        private void OnEditorLocationChanged(object sender, EventArgs e)
        {
            Moved?.Invoke(this, new MovedEventArgs(_rce.Location));
        }

        private void OnEditorSizeChanged(object sender, EventArgs e)
        {
            Resized?.Invoke(this, new ResizedEventArgs(_rce.Bounds));
        }

        private void OnEditorGotFocus(object sender, EventArgs e)
        {
            GotFocus?.Invoke(this, e);
        }

        private void OnEditorLostFocus(object sender, EventArgs e)
        {
            LostFocus?.Invoke(this, e);
        }

        private void OnEditorHideOnClosed(object sender, EventArgs e)
        {
            Stowed?.Invoke(this, e);
        }

        /// <summary>
        /// Detaches first, so no further window events are relayed once Closed has been raised.
        /// </summary>
        private void OnEditorClosed(object sender, EventArgs e)
        {
            UnsubscribeWindowEvents();

            Closed?.Invoke(this, e);
        }

        /// <summary>
        /// Binds the wrapper under the command's own Id.
        /// </summary>
        public void BindCommand(CodeEditorCommand command)
        {
            _rce.ActiveCommands.BindCommand(command.Id, new CommandWrapper(command));
        }

        /// <summary>
        /// Lets one command be bound under an ID other than its own; the wrapper's ID is still
        /// command.Id.
        /// </summary>
        public void BindCommand(string commandId, CodeEditorCommand command)
        {
            _rce.ActiveCommands.BindCommand(commandId, new CommandWrapper(command));
        }

        public void UnbindCommand(string commandId)
        {
            _rce.ActiveCommands.UnbindCommand(commandId);
        }

        public void UnbindCommands()
        {
            _rce.ActiveCommands.ClearBindings();
        }

        /// <summary>
        /// Returns RCE's task so callers can await the command's completion.
        /// </summary>
        public Task TriggerCommand(string commandId)
        {
            return _rce.ActiveCommands.Execute(commandId);
        }

        /// <summary>
        /// Null when no code is active.
        /// </summary>
        public Code ActiveCode => _rce.ActiveState.ActiveCode?.Code;

        /// <summary>
        /// Materialised into an array, so later changes to the editor state do not affect an
        /// enumeration already taken.
        /// </summary>
        public IEnumerable<Code> Codes => _rce.ActiveState.Codes.Select(sc => sc.Code).ToArray();

        public ICollection<Template> ScriptTemplates => _rce.Browser.Templates.ScriptTemplates;

        /// <summary>
        /// Depends on the ordering of EditorState: any state at or above Executing counts, as does
        /// a running group execution.
        /// </summary>
        public bool IsExecuting => _rce.ActiveState.CurrentState >= EditorState.Executing || _rce.ActiveState.IsGroupExecuting;
        
        /// <summary>
        /// A null Code from CreateCode is ignored. Exceptions are logged in full, shown as a
        /// localized notification and not rethrown. The three wrapping overloads differ only in the
        /// second argument passed to LocalizeString.
        /// </summary>
        public void AddCode(string script, bool locked = false, bool readOnly = false)
        {
            try
            {
                var code = RhinoCode.CreateCode(script);

                if (code != null)
                {
                    AddCode(code, locked, readOnly);
                }
            }
            catch (Exception ex)
            {
                RhinoCode.Logger.Error($"Error adding code | {ex}");
                _rce.NotifyError(Rhino.UI.Localization.LocalizeString("Error adding script", 2));
            }
        }

        public void AddCode(Uri storageUri, bool locked = false, bool readOnly = false)
        {
            try
            {
                var code = RhinoCode.CreateCode(storageUri);

                if (code != null)
                {
                    AddCode(code, locked, readOnly);
                }
            }
            catch (Exception ex)
            {
                RhinoCode.Logger.Error($"Error adding code | {ex}");
                _rce.NotifyError(Rhino.UI.Localization.LocalizeString("Error adding script", 3));
            }
        }

        public void AddCode(Template template, bool locked = false, bool readOnly = false)
        {
            try
            {
                var code = template.CreateCode();

                if (code != null)
                {
                    AddCode(code, locked, readOnly);
                }
            }
            catch (Exception ex)
            {
                RhinoCode.Logger.Error($"Error adding code | {ex}");
                _rce.NotifyError(Rhino.UI.Localization.LocalizeString("Error adding script", 4));
            }
        }

        /// <summary>
        /// All AddCode overloads and constructors end here; this one catches nothing.
        /// </summary>
        public void AddCode(Code code, bool locked = false, bool readOnly = false)
        {
            _rce.ActiveState.AddCode(code, new AddOptions{ AddAsLocked = locked, AddAsReadOnly = readOnly});
        }

        /// <summary>
        /// Removal goes by code.Id, so any Code carrying the same Id is the one removed.
        /// </summary>
        public void RemoveCode(Code code)
        {
            _rce.ActiveState.RemoveCode(code.Id);
        }

        public void RemoveAllCodes()
        {
            _rce.ActiveState.RemoveCodes();
        }

        public void OpenPreview(ICode code)
        {
            _rce.ActiveState.OpenPreview(code);
        }

        public void ClosePreview()
        {
            _rce.ActiveState.ClosePreview();
        }

        /// <summary>
        /// Null when no project is active.
        /// </summary>
        public IProject ActiveProject => _rce.ActiveState.ActiveProject?.Project;

        /// <summary>
        /// The getter uses an as-cast, so it returns null when the control board is not a
        /// CodeEditorDashboard; the setter stores whatever it is given.
        /// </summary>
        public CodeEditorDashboard Dashboard
        {
            get => _rce.ActiveStyle.ControlBoard as CodeEditorDashboard;
            set => _rce.ActiveStyle.ControlBoard = value;

        }

        public bool BrowserVisible
        {
            get => _rce.ActiveOptions.ShowBrowser;
            set => _rce.ActiveOptions.ShowBrowser = value;
        }

        /// <summary>
        /// The setter calls Explore instead of assigning, so the getter returns whatever Library
        /// the explorer holds afterward. The templates and examples libraries below work the same
        /// way.
        /// </summary>
        public ILibrary ExplorerLibrary
        {
            get => _rce.Browser.Explorer.Library;
            set => _rce.Browser.Explorer.Explore(value);
        }

        public ILibrary TemplatesLibrary
        {
            get => _rce.Browser.Templates.Library;
            set => _rce.Browser.Templates.Explore(value);
        }

        public ILibrary ExamplesLibrary
        {
            get => _rce.Browser.Examples.Library;
            set => _rce.Browser.Examples.Explore(value);
        }

        public Template SelectedTemplate => _rce.Browser.Templates.SelectedCode;
        public Template SelectedExample => _rce.Browser.Examples.SelectedCode;

        /// <summary>
        /// Runs the tray command through the command table rather than changing the browser state
        /// directly.
        /// </summary>
        public void ShowExplorer()
        {
            _rce.ActiveCommands.Execute<ToggleExplorerTrayCommand>();
        }

        public void ShowTemplates()
        {
            _rce.ActiveCommands.Execute<ToggleTemplatesTrayCommand>();
        }

        public void ShowExamples()
        {
            _rce.ActiveCommands.Execute<ToggleExamplesTrayCommand>();
        }

        public bool TerminalVisible
        {
            get => _rce.ActiveOptions.ShowConsole;
            set => _rce.ActiveOptions.ShowConsole = value;
        }

        /// <summary>
        /// The stream kind comes from the active options for the given build kind, which defaults
        /// to None.
        /// </summary>
        public CodeEditorStream CreateOutputStream(BuildKind buildKind = BuildKind.None)
        {
            return CodeEditorStream.CreateStandardOutput(_rce.ActiveOptions.GetStreamKind(buildKind), _rce);
        }

        public CodeEditorStream CreateErrorStream(BuildKind buildKind = BuildKind.None)
        {
            return CodeEditorStream.CreateStandardError(_rce.ActiveOptions.GetStreamKind(buildKind), _rce);
        }

        public void ClearTerminal()
        {
            _rce.Console.Terminal.ClearView();
        }

        /// <summary>
        /// This Show* method and the Notify* methods below each forward directly to the RCE method
        /// of the same name.
        /// </summary>
        public void ShowOk(string message)
        {
            _rce.ShowOk(message);
        }

        public void ShowInfo(string message)
        {
            _rce.ShowInfo(message);
        }

        public void ShowWarning(string message)
        {
            _rce.ShowWarning(message);
        }

        public void ShowError(string message)
        {
            _rce.ShowError(message);
        }

        public void NotifyOk(string message)
        {
            _rce.NotifyOk(message);
        }

        public void NotifyInfo(string message)
        {
            _rce.NotifyInfo(message);
        }

        public void NotifyWarning(string message)
        {
            _rce.NotifyWarning(message);
        }

        public void NotifyError(string message)
        {
            _rce.NotifyError(message);
        }

        public void NotifyRestoreError(Code code, ContextIdentity contextId, Exception restoreEx)
        {
            _rce.NotifyRestoreError(code, contextId, restoreEx);
        }

        public void NotifyCompileError(Code code, ContextIdentity contextId, CompileException compileEx)
        {
            _rce.NotifyCompileError(code, contextId, compileEx);
        }

        public void NotifyExecuteError(Code code, ContextIdentity contextId, ExecuteException exception)
        {
            _rce.NotifyExecuteError(code, contextId, exception, false);
        }

        public DialogResult PromptQuestion(string message, MessageBoxType messageType = MessageBoxType.Question, bool defaultYes = false, bool showCancel = false)
        {
            return _rce.PromptQuestion(message, messageType, defaultYes, showCancel);
        }

        /// <summary>
        /// Wrappers are created lazily by Select, as RCE enumerates the sequence.
        /// </summary>
        public Task PromptPickCommandAsync(IEnumerable<CodeEditorCommand> commands)
        {
            return _rce.PromptPickDynamicCommandAsync(commands.Select(c => new CommandWrapper(c)));
        }
    
        /// <summary>
        /// The static helpers need no editor instance and forward straight to the static RCE and
        /// RCL members.
        /// </summary>
        public static void OpenUrl(string url)
        {
            RCE.OpenUrl(url);
        }

        public static void OpenFileBrowser(Uri uri)
        {
            RCE.OpenFileBrowser(uri);
        }

        public static void OpenFileBrowser(string path)
        {
            RCE.OpenFileBrowser(path);
        }

        public static void OpenFileBrowser(ICode code)
        {
            RCE.OpenFileBrowser(code);
        }

        public static void CopyCodePath(ICode code)
        {
            RCE.CopyCodePath(code);
        }

        public static void CopyPath(Uri uri)
        {
            RCE.CopyPath(uri);
        }

        public static void CopyText(string text)
        {
            RCE.CopyText(text);
        }

        public static void OpenLogs(Window owner)
        {
            RCL.Open(owner);
        }

        /// <summary>
        /// The setter registers the theme with the registry instead of assigning a field, so
        /// reading it back returns whatever ThemeRegistry.ActiveTheme then holds.
        /// </summary>
        public static Theme ActiveTheme
        {
            get => ThemeRegistry.ActiveTheme;
            set => ThemeRegistry.RegisterTheme(value, true);
        }

        public static IEnumerable<Theme> Themes => ThemeRegistry.Themes;

        /// <summary>
        /// Like Show, except that on first load it sets HideOnClose so closing hides the editor.
        /// EndEdit clears the flag before closing, so that close really closes.
        /// </summary>
        public void BeginEdit()
        {
            if (_rce.Loaded)
            {
                if (!_rce.HasFocus)
                {
                    Focus();
                }
            }
            else
            {
                SubscribeWindowEvents();

                _rce.HideOnClose = true;
                _rce.Show();
            }
        }

        /// <summary>
        /// Does nothing if the editor never loaded.
        /// </summary>
        public void EndEdit()
        {
            if (_rce.Loaded)
            {
                _rce.HideOnClose = false;
                _rce.Close();
            }
        }

        /// <summary>
        /// If already loaded, it only focuses the editor, and only when it lacks focus. Otherwise
        /// it subscribes to events and shows the editor.
        /// </summary>
        public void Show()
        {
            if (_rce.Loaded)
            {
                if (!_rce.HasFocus)
                {
                    Focus();
                }
            }
            else
            {
                SubscribeWindowEvents();

                _rce.Show();
            }
        }

        public void Focus()
        {
            _rce.Focus();
        }

        /// <summary>
        /// Hiding leaves the event subscriptions in place.
        /// </summary>
        public void Hide()
        {
            _rce.Hide();
        }
    }
}
