/*
 * Supplies the shared plumbing for editor commands: each command starts disabled, can mirror
 * another command's title, description and enabled flag through Eto bindings, and offers static
 * helpers that subclasses call from ExecuteWith. The helpers wait for a language to finish pending
 * work, resolve an ICode to code, route code to the native editor, an external editor or an error
 * notice, and show storage-site dialogs to load one or many scripts, resources or projects. Most
 * load failures are written to the RhinoCode logger and shown through NotifyError instead of being
 * thrown.
 */
using RhinoCodeEditor.Menus;
using Eto.Forms;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;

using RhinoCodeEditor.Editor.Controls;
using RhinoCodeEditor.Editor.Menus;
using RhinoCodeEditor.Themes;

using Binding = Eto.Forms.Binding;

namespace RhinoCodeEditor.Editor.Commands;
/// <summary>
/// Represents the base command class for commands in the Rhino code editor. 
/// Supplements the <see cref="RhinoCodeEditor.Commands.BaseCommand"/> with editor capabilities. 
/// </summary>
abstract class BaseCommand : RhinoCodeEditor.Commands.BaseCommand, IOptionsControl, IStatedControl {

    /// <summary>
    /// These scope and update members satisfy IOptionsControl and IStatedControl; WithCodeCommand
    /// shows a typical UpdateState that recomputes Enabled from the editor state.
    /// </summary>
    public abstract OptionsScope OptionsScope { get; protected set; }
    public abstract void UpdateOptions(RCE rce);

    public abstract StateScope StateScope { get; protected set; }
    public abstract void UpdateState(RCE rce);

    /// <summary>
    /// Asynchronously executes the command with the current code executor. 
    /// </summary>
    /// <param name="rce"><see cref="RCE"/></param>
    public abstract Task ExecuteWith(RCE rce);

    /// <summary>
    /// The host's text for an English title or description.
    /// </summary>
    protected static string Localize(string english) => Localization.LocalizeString(english, 0);

    /// <summary>
    /// Holds exactly the three bindings that BindCommand creates, so RemoveBoundCommand can take
    /// those out of the control's Bindings collection without touching any other binding.
    /// </summary>
    private readonly List<Binding> _boundBindings = [];

    protected BaseCommand() : base() {
        // Commands begin disabled until UpdateState or a bound command's Enabled binding sets the
        // flag.
        Enabled = false;
    }
    /// <summary>
    /// Creates a <see cref="MenuItem"/> from the command.
    /// </summary>
    /// <returns>The created <see cref="MenuItem"/>.</returns>
    public override MenuItem CreateMenuItem() {
        // Returns the editor's own menu item type wrapping this command in place of the base
        // implementation; the tool item and button factories below do the same.
        return new CommandMenuItem(this);
    }
    /// <summary>
    /// Creates a <see cref="ToolItem"/> from the command.
    /// </summary>
    /// <returns>The created <see cref="ToolItem"/>.</returns>
    public override ToolItem CreateToolItem() {
        return new CommandToolItem(this);
    }
    /// <summary>
    /// Creates a <see cref="CommandButton"/> from the command.
    /// </summary>
    /// <param name="compact">Flag indicating if the button should appear in compact mode with only the icon.</param>
    /// <returns>The created <see cref="CommandButton"/>.</returns>
    public override RhinoCodeEditor.Controls.CommandButton CreateButton(bool compact = false) {
        return new CommandButton(this, compact);
    }

    /// <summary>
    /// Gets the binding handling flag.
    /// </summary>
    public bool HandlesBoundCommand { get; protected set; }
    /// <summary>
    /// Gets a value indicating whether the editor command is bound to an internal command.
    /// </summary>
    public bool HasBoundCommand => BoundCommand is not null;
    /// <summary>
    /// Gets the bound command.
    /// </summary>
    public BoundCommand BoundCommand { get; private set; }
    /// <summary>
    /// Binds the specified internal <see cref="BoundCommand"/> to the current <see cref="BaseCommand"/> instance.
    /// </summary>
    /// <param name="boundCommand">The <see cref="BoundCommand"/> to bind.</param>
    /// <remarks>The method first removes any existing bound internal <see cref="BoundCommand"/> from this instance
    /// by calling <see cref="RemoveBoundCommand()"/>, in case there is already one present. If the <paramref name="boundCommand"/> is
    /// null, the method returns without performing any action.</remarks>
    public void BindCommand(BoundCommand boundCommand) {
        // Unbinding first means a second BindCommand call leaves only the new command's bindings,
        // and passing null acts as a plain unbind.
        RemoveBoundCommand();
        if (boundCommand is null) { return; }
        BoundCommand = boundCommand;
        // From here Title, Description and Enabled follow the bound command's values; each
        // returned binding is recorded so it can be removed later.
        _boundBindings.Add(this.Bind(b => b.Title, boundCommand, c => c.Title));
        _boundBindings.Add(this.Bind(b => b.Description, boundCommand, c => c.Description));
        _boundBindings.Add(this.Bind(b => b.Enabled, boundCommand, c => c.Enabled));
    }

    public void RemoveBoundCommand() {
        // Calling this when nothing is bound does nothing.
        if (BoundCommand is not null) {
            // Only the bindings recorded by BindCommand are removed, then the list is cleared so a
            // later BindCommand starts from empty.
            _boundBindings.ForEach(b => Bindings.Remove(b));
            _boundBindings.Clear();
            BoundCommand = null;
        }
    }

    /// <summary>
    /// Only when the language registry reports pending work for spec does this create a status
    /// responder and await completion; a language with nothing pending returns at once without
    /// creating a responder.
    /// </summary>
    protected static async Task WaitLanguageReady(RCE rce, LanguageSpec spec) {
        if (RhinoCode.Languages.QueryAwaiting(spec).Any()) {
            var progress = rce.Status.CreateStatusResponder(spec);
            await RhinoCode.Languages.WaitStatusCompleteAsync(spec, progress);
        }
    }

    /// <summary>
    /// A Template already open in the active state yields the code instance held there, so the
    /// command acts on the open code; any other ICode, or a template that is not open, gets a fresh
    /// instance from CreateCode.
    /// </summary>
    protected static Rhino.Runtime.Code.Code GetCode(RCE rce, ICode icode) {
        if (icode is Template template) {
            var stateCode = rce.ActiveState.FindCode(template.Id);
            var code = stateCode?.Code;
            if (code is not null) { return code; }
        }
        return icode.CreateCode();
    }

    protected static void OpenItem(RCE rce, ICode icode, AddOptions options = null) {

        // A template already held by the active state is not opened a second time.
        if (icode is Template template && rce.ActiveState.ContainsCode(template)) {
            return;
        }

        // When a project server recognises the item's URI, the item is opened as a project instead
        // of as a single script.
        var uri = icode.Uri;
        if (uri is not null && RhinoCode.ProjectServers.HasServerFor(uri)) {
            OpenProject(rce, icode.Uri);
            return;
        }

        // The result of CreateCode is opened only if it is a Rhino.Runtime.Code.Code; anything
        // else, including null, is ignored.
        if (icode.CreateCode() is Rhino.Runtime.Code.Code code) {
            OpenCode(rce, code, options);
        }
    }
    protected static void OpenCode(RCE rce, Rhino.Runtime.Code.Code code, AddOptions options = null) {
        // The language's EditorKind picks the route: Native adds the code to the active state with
        // the given options, External hands it to the language's own editor with the current
        // editor options and theme, and None or any unlisted kind shows an error notice.
        switch (code.Language.Capabilities.EditorKind) {
            case EditorKind.Native:
                rce.ActiveState.AddCode(code, options);
                break;
            case EditorKind.External:
                code.Edit<Eto.Forms.Control>(rce.ActiveOptions.GetEditorOptions(), rce.ActiveOptions.GetEditorTheme());
                break;
            case EditorKind.None:
            default:
                rce.NotifyError(Localization.LocalizeString("Script is not editable in this editor", 46));
                break;
        }
    }

    /// <summary>
    /// Shows a single-file open dialog listing a filter for any language plus every openable
    /// language's filters; when Load returns null the method returns false with entry null, and on
    /// an exception it logs, notifies the user and also returns false.
    /// </summary>
    protected static bool TryLoadCode(RCE rce, IStorageSite site, out StorageEntry entry) {
        entry = null;
        try {
            // The using declaration disposes the storage-site context when the try block ends,
            // whether it ends normally or through an exception.
            using var ctx = site.Open<Form>(rce, ThemeRegistry.StorageSiteTheme);
            var storage = ctx.Load([
                StorageExtensionFilter.AnyLanguage(),
                .. RCE.OpenableLanguages.SelectMany(l => l.StorageFilters)
            ], Localization.LocalizeString("Open Script", 43));
            if (storage is not null) {
                entry = new StorageEntry(storage);
                return true;
            }
        } catch (Exception ex) {
            RhinoCode.Logger.Error($"Error loading code | {ex}");
            rce.NotifyError(Localization.LocalizeString("Error loading script", 45));
        }
        return false;
    }
    /// <summary>
    /// Same flow as the general overload, but the dialog lists only openable languages that pass
    /// languageSpec, and the resulting entry is tagged with that spec.
    /// </summary>
    protected static bool TryLoadCode(RCE rce, IStorageSite site, LanguageSpec languageSpec, out StorageEntry entry) {
        entry = null;
        try {
            using var ctx = site.Open<Form>(rce, ThemeRegistry.StorageSiteTheme);
            var languages = RCE.OpenableLanguages.WherePasses(languageSpec);
            var filters = languages.SelectMany(l => l.StorageFilters);
            var storage = ctx.Load([
                StorageExtensionFilter.AnyOfLanguage(languages),
                .. filters
            ], Localization.LocalizeString("Open Script", 80));
            if (storage != null) {
                entry = new StorageEntry(storage, languageSpec);
                return true;
            }
        } catch (Exception ex) {
            RhinoCode.Logger.Error($"Error loading code of {languageSpec}  | {ex}");
            rce.NotifyError(string.Format(Localization.LocalizeString("Error loading \"{0}\" script", 47), languageSpec));
        }
        return false;
    }
    /// <summary>
    /// Narrows the dialog to one language; its Id is cast to LanguageSpec for the entry and appears
    /// in the log and error text.
    /// </summary>
    protected static bool TryLoadCode(RCE rce, IStorageSite site, ILanguage language, out StorageEntry entry) {
        entry = null;
        try {
            using var ctx = site.Open<Form>(rce, ThemeRegistry.StorageSiteTheme);
            var storage = ctx.Load([
                StorageExtensionFilter.AnyOfLanguage(language),
                .. language.StorageFilters
            ], Localization.LocalizeString("Open Script", 80));
            if (storage != null) {
                entry = new StorageEntry(storage, (LanguageSpec)language.Id);
                return true;
            }
        } catch (Exception ex) {
            RhinoCode.Logger.Error($"Error loading code of {language.Id}  | {ex}");
            rce.NotifyError(string.Format(Localization.LocalizeString("Error loading \"{0}\" script", 47), language.Id));
        }
        return false;
    }
    /// <summary>
    /// Resource loading offers only the catch-all filter, so any file can be picked regardless of
    /// language.
    /// </summary>
    protected static bool TryLoadResource(RCE rce, IStorageSite site, out StorageEntry entry) {
        entry = null;
        try {
            using var ctx = site.Open<Form>(rce, ThemeRegistry.StorageSiteTheme);
            var storage = ctx.Load([
                StorageExtensionFilter.Any,
            ], Localization.LocalizeString("Open Resource", 83));
            if (storage != null) {
                entry = new StorageEntry(storage);
                return true;
            }
        } catch (Exception ex) {
            RhinoCode.Logger.Error($"Error loading file  | {ex}");
            rce.NotifyError(Localization.LocalizeString("Error loading file", 48));
        }
        return false;
    }
    /// <summary>
    /// Iterator method: the dialog opens only when the caller starts enumerating, and the context
    /// stays open until enumeration finishes or the enumerator is disposed. Exceptions from opening
    /// the site or from LoadMany are not caught here and reach the caller.
    /// </summary>
    protected static IEnumerable<StorageEntry> LoadManyCode(RCE rce, IStorageSite site) {
        using var ctx = site.Open<Form>(rce, ThemeRegistry.StorageSiteTheme);
        var storages = ctx.LoadMany([
            StorageExtensionFilter.AnyLanguage(),
            .. RCE.OpenableLanguages.SelectMany(l => l.StorageFilters)
        ], Localization.LocalizeString("Open Script(s)", 84));

        foreach (var storage in storages) {
            StorageEntry entry = null;
            try {
                // A file whose StorageEntry construction throws is logged, reported and skipped,
                // so the remaining selected files are still yielded.
                entry = new StorageEntry(storage);
            } catch (Exception ex) {
                RhinoCode.Logger.Error($"Error loading code | {ex}");
                rce.NotifyError(Localization.LocalizeString("Error loading script", 45));
            }
            if (entry is not null) {
                yield return entry;
            }
        }
    }
    /// <summary>
    /// Like the general LoadManyCode, but the filters are limited to openable languages passing
    /// languageSpec and each entry is tagged with that spec.
    /// </summary>
    protected static IEnumerable<StorageEntry> LoadManyCode(RCE rce, IStorageSite site, LanguageSpec languageSpec) {
        using var ctx = site.Open<Form>(rce, ThemeRegistry.StorageSiteTheme);

        var languages = RCE.OpenableLanguages.WherePasses(languageSpec);
        var storages = ctx.LoadMany([
            StorageExtensionFilter.AnyOfLanguage(languages),
            .. languages.SelectMany(l => l.StorageFilters)
        ], Localization.LocalizeString("Open Script(s)", 320));

        foreach (var storage in storages) {
            StorageEntry entry = null;
            try {
                entry = new StorageEntry(storage, languageSpec);
            } catch (Exception ex) {
                RhinoCode.Logger.Error($"Error loading code | {ex}");
                rce.NotifyError(Localization.LocalizeString("Error loading script", 45));
            }
            if (entry is not null) {
                yield return entry;
            }
        }
    }
    /// <summary>
    /// Single-language variant; each entry is tagged with the language's Id cast to LanguageSpec.
    /// </summary>
    protected static IEnumerable<StorageEntry> LoadManyCode(RCE rce, IStorageSite site, ILanguage language) {
        using var ctx = site.Open<Form>(rce, ThemeRegistry.StorageSiteTheme);
        var storages = ctx.LoadMany([
            StorageExtensionFilter.AnyOfLanguage(language),
            .. language.StorageFilters
        ], Localization.LocalizeString("Open Script(s)", 321));

        foreach (var storage in storages) {
            StorageEntry entry = null;
            try {
                entry = new StorageEntry(storage, (LanguageSpec)language.Id);
            } catch (Exception ex) {
                RhinoCode.Logger.Error($"Error loading code | {ex}");
                rce.NotifyError(Localization.LocalizeString("Error loading script", 45));
            }
            if (entry is not null) {
                yield return entry;
            }
        }
    }
    /// <summary>
    /// Loads any selected files as resources; a file that fails is reported with the generic file
    /// error and skipped.
    /// </summary>
    protected static IEnumerable<StorageEntry> LoadManyResource(RCE rce, IStorageSite site) {
        using var ctx = site.Open<Form>(rce, ThemeRegistry.StorageSiteTheme);
        var storages = ctx.LoadMany([
            StorageExtensionFilter.Any,
        ], Localization.LocalizeString("Open Resource", 446));

        foreach (var storage in storages) {
            StorageEntry entry = null;
            try {
                entry = new StorageEntry(storage);
            } catch (Exception ex) {
                RhinoCode.Logger.Error($"Error loading resource file  | {ex}");
                rce.NotifyError(Localization.LocalizeString("Error loading file", 48));
            }
            if (entry is not null) {
                yield return entry;
            }
        }
    }

    /// <summary>
    /// Two try levels keep failures apart: an error building the project from the chosen storage
    /// reports a creation error, while an error opening the site or loading reports a loading
    /// error. A null storage from the dialog does nothing.
    /// </summary>
    protected static void OpenProject(RCE rce, IProjectServer server, IStorageSite site) {
        try {
            using var ctx = site.Open<Form>(rce, ThemeRegistry.StorageSiteTheme);
            var storage = ctx.Load(server.StorageFilters, Localization.LocalizeString("Open Project", 434));
            if (storage is not null) {
                try {
                    // The IProject overload catches its own opening errors, so the inner catch
                    // here only sees failures thrown by CreateProject.
                    OpenProject(rce, server.CreateProject(storage));
                } catch (Exception ex) {
                    RhinoCode.Logger.Error($"Error creating project | {ex}");
                    rce.NotifyError(Localization.LocalizeString("Error creating project", 92));
                }
            }
        } catch (Exception ex) {
            RhinoCode.Logger.Error($"Error loading project | {ex}");
            rce.NotifyError(Localization.LocalizeString("Error loading project", 93));
        }
    }
    /// <summary>
    /// ShowBrowser is set only after OpenProject returns, so if opening throws the browser option
    /// is left unchanged.
    /// </summary>
    protected static void OpenProject(RCE rce, IProject project) {
        try {
            rce.ActiveState.OpenProject(project);
            rce.ActiveOptions.ShowBrowser = true;
        } catch (Exception ex) {
            RhinoCode.Logger.Error($"Error opening project | {ex}");
            rce.NotifyError(Localization.LocalizeString("Error opening project", 92));
        }
    }
    /// <summary>
    /// OpenItem calls this only after HasServerFor has confirmed that a server handles the URI; any
    /// failure while creating or opening the project is logged and reported.
    /// </summary>
    protected static void OpenProject(RCE rce, Uri uri) {
        try {
            var project = RhinoCode.ProjectServers.CreateProject(uri);
            rce.ActiveState.OpenProject(project);
            rce.ActiveOptions.ShowBrowser = true;
        } catch (Exception ex) {
            RhinoCode.Logger.Error($"Error opening project | {ex}");
            rce.NotifyError(Localization.LocalizeString("Error opening project", 92));
        }
    }
}
