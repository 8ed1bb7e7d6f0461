/*
 * Provides a base for commands that act on the active project, plus static helpers used by those
 * commands and by ProjectAddMenu to add, edit, remove and save project content. Adding loads
 * entries through a storage site and puts them into the project. Each new code entry is then
 * opened in the editor, unless its language uses an external editor and auto-open is switched off.
 * Every removal asks the user to confirm before it changes anything. Project changes sit in try
 * blocks that log the exception and report a localized message through rce.NotifyError.
 * UpdateState enables derived commands only while the editor is idling or editing with a project
 * loaded.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;
using RhinoCodeEditor.Editor.Dialogs;
using RhinoCodeEditor.Extensions;
using RhinoCodeEditor.Menus;
using RhinoCodeEditor.Themes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RhinoCodeEditor.Editor.Commands
{
    internal abstract class WithProjectCommand : WithEditorReadyNotEmbeddedCommand
    {
        /// <summary>
        /// The language is taken from the path's LanguageSpec. If TryLoadCode returns false,
        /// nothing is added.
        /// </summary>
        public static void AddItem(RCE rce, IStorageSite site, IProject project, ProjectPath path)
        {
            if (TryLoadCode(rce, site, path.LanguageSpec, out var entry))
                AddItem(rce, project, path, entry);
        }
        /// <summary>
        /// This works the same way, but the caller supplies the language used to load the code.
        /// </summary>
        public static void AddItem(RCE rce, IStorageSite site, IProject project, ProjectPath path, ILanguage language)
        {
            if (TryLoadCode(rce, site, language, out var entry))
                AddItem(rce, project, path, entry);
        }
        /// <summary>
        /// project.Add returns the new entry, and the latest language matching its LanguageSpec
        /// provides the EditorKind. If no language matches, editorKind is null and the entry is
        /// opened anyway. An exception thrown by OpenItem is still caught and reported, even though
        /// the entry was already added.
        /// </summary>
        public static void AddItem(RCE rce, IProject project, ProjectPath path, StorageEntry entry)
        {
            try
            {
                var projectEntry = project.Add(path, entry);
                var editorKind = RhinoCode.Languages.QueryLatest(projectEntry.LanguageSpec)?.Capabilities.EditorKind;
                // The entry stays in the project but is not opened, and the "Added" log line is
                // skipped as well.
                if (editorKind == EditorKind.External && !rce.ActiveOptions.AutoOpenExternEditors)
                    return;

                OpenItem(rce, projectEntry);
                RhinoCode.Logger.Info($"Added {projectEntry} to active project");
            }
            catch (LibraryCodeExistsException ex)
            {
                // This specific exception is caught before the general one, so duplicate code gets
                // its own message.
                RhinoCode.Logger.Error($"Error re-adding code that already exists in project  | {ex}");
                rce.NotifyError(Localization.LocalizeString("Script already exists in project", 85));
            }
            catch (Exception ex)
            {
                RhinoCode.Logger.Error($"Error adding code to project  | {ex}");
                rce.NotifyError(Localization.LocalizeString("Error adding script", 94));
            }
        }

        /// <summary>
        /// Only the loaded entry's Uri is recorded in project.Resources. If loading fails, nothing
        /// is added.
        /// </summary>
        public static void AddResource(RCE rce, IStorageSite site, IProject project)
        {
            if (TryLoadResource(rce, site, out var entry))
            {
                try
                {
                    project.Resources.Add(entry.Uri);
                    RhinoCode.Logger.Info($"Added {entry.Uri} to active project");
                }
                catch (Exception ex)
                {
                    RhinoCode.Logger.Error($"Error adding resource to project  | {ex}");
                    rce.NotifyError(Localization.LocalizeString("Error adding shared file", 485));
                }
            }
        }

        /// <summary>
        /// Prompts for a path through the storage site. A null result ends the method quietly.
        /// Otherwise the language builds a library from the path and the library is added, after
        /// which the project panel is refreshed so the library appears.
        /// </summary>
        public static void AddLibrary(RCE rce, IStorageSite site, IProject project, ILanguage language) 
        {
            // The storage context stays open across both the prompt and the add, and is disposed
            // afterwards.
            using (var context = site.Open(rce, ThemeRegistry.StorageSiteTheme))
            {
                var uri = context.GetPath(Localization.LocalizeString("Select Library", 490));
                if (uri is null)
                    return;

                try
                {
                    var library = language.CreateLibrary(uri);
                    project.Libraries.Add(library);
                    rce.Browser.Project.RefreshProject();
                    RhinoCode.Logger.Info($"Added library {library} to active project");
                }
                catch (Exception ex)
                {
                    RhinoCode.Logger.Error($"Error adding library of {language.Id} | {ex}");
                    rce.NotifyError(string.Format(Localization.LocalizeString("Error adding library of \"{0}\"", 512), language.Id));
                }
            }
        }

        public static void AddManyItem(RCE rce, IStorageSite site, IProject project, ProjectPath path)
            => AddManyItem(rce, project, path, LoadManyCode(rce, site, path.LanguageSpec));
        public static void AddManyItem(RCE rce, IStorageSite site, IProject project, ProjectPath path, ILanguage language) 
            => AddManyItem(rce, project, path, LoadManyCode(rce, site, language));

        /// <summary>
        /// A single try wraps the whole loop, so the first failure stops it. Example: with three
        /// entries where the second already exists, the first is added and opened, "Script already
        /// exists in project" is shown, and the third is never attempted.
        /// </summary>
        public static void AddManyItem(RCE rce, IProject project, ProjectPath path, IEnumerable<StorageEntry> entries)
        {
            try
            {
                foreach (var entry in entries)
                {
                    var projectEntry = project.Add(path, entry);
                    var editorKind = RhinoCode.Languages.QueryLatest(projectEntry.LanguageSpec)?.Capabilities.EditorKind;

                    if (editorKind == EditorKind.External && !rce.ActiveOptions.AutoOpenExternEditors)
                        continue;

                    OpenItem(rce, projectEntry);
                    RhinoCode.Logger.Info($"Added {projectEntry} to active project");
                }
            }
            catch (LibraryCodeExistsException ex)
            {
                RhinoCode.Logger.Error($"Error re-adding code that already exists in project  | {ex}");
                rce.NotifyError(Localization.LocalizeString("Script already exists in project", 85));
            }
            catch (Exception ex)
            {
                RhinoCode.Logger.Error($"Error adding code to project  | {ex}");
                rce.NotifyError(Localization.LocalizeString("Error adding script", 94));
            }
        }

        /// <summary>
        /// Here the try sits inside the loop, so each failing resource reports its own error and
        /// the remaining resources are still added.
        /// </summary>
        public static void AddManyResource(RCE rce, IStorageSite site, IProject project)
        {
            var entries = LoadManyResource(rce, site);
            foreach (var entry in entries)
            {
                try
                {
                    project.Resources.Add(entry.Uri);
                    RhinoCode.Logger.Info($"Added {entry.Uri} to active project");
                }
                catch (Exception ex)
                {
                    RhinoCode.Logger.Error($"Error adding resource to project  | {ex}");
                    rce.NotifyError(Localization.LocalizeString("Error adding shared file", 485));
                }
            }
        }

        /// <summary>
        /// A null project or item returns without a message. When the dialog reports a change,
        /// every open code state with the same Id gets its title refreshed so it matches the edited
        /// item.
        /// </summary>
        public static void EditItem(RCE rce, IProject project, ProjectCode item)
        {
            if (project is null || item is null)
                return;

            try
            {
                if (ProjectEditCodeDialog.Edit(rce, project, item))
                {
                    foreach (var state in rce.ActiveState.Codes)
                    {
                        if (state.Code.Id == item.Id)
                            state.Code.SetTitle(item);
                    }
                }
            }
            catch (Exception ex)
            {
                RhinoCode.Logger.Error($"Error editing code with id {item.Id} in active project | {ex}");
                rce.NotifyError(Localization.LocalizeString("Error editing script", 186));
            }
        }

        /// <summary>
        /// The prompt names the path's endpoint title, and only an explicit Yes removes the path.
        /// </summary>
        public static void RemovePath(RCE rce, IProject project, ProjectPath path)
        {
            if (project is null || path is null)
                return;

            var dialogText = string.Format(Localization.LocalizeString("Are you sure you want to delete \"{0}\"?", 187), path.Uri.GetEndpointTitle());
            if (DialogResult.Yes == rce.PromptQuestion(dialogText, MessageBoxType.Question))
            {
                try
                {
                    project.Remove(path);
                    RhinoCode.Logger.Info($"Removed {path} from active project");
                }
                catch (Exception ex)
                {
                    RhinoCode.Logger.Error($"Error removing path with id {path} from active project | {ex}");
                    rce.NotifyError(Localization.LocalizeString("Error removing path", 421));
                }
            }
        }

        /// <summary>
        /// The item is removed by Id. LibraryCodeMissingException gets a separate message when that
        /// Id is no longer in the project.
        /// </summary>
        public static void RemoveItem(RCE rce, IProject project, ProjectCode item)
        {
            if (project is null || item is null)
                return;

            var dialogText = string.Format(Localization.LocalizeString("Are you sure you want to delete \"{0}\"?", 187), item.Title);
            if (DialogResult.Yes == rce.PromptQuestion(dialogText, MessageBoxType.Question))
            {
                try
                {
                    project.Remove(item.Id);
                    RhinoCode.Logger.Info($"Removed {item} from active project");
                }
                catch (LibraryCodeMissingException ex)
                {
                    RhinoCode.Logger.Error($"Error removing missing code from project  | {ex}");
                    rce.NotifyError(Localization.LocalizeString("Script is not in project", 250));
                }
                catch (Exception ex)
                {
                    RhinoCode.Logger.Error($"Error removing code with id {item.Id} from active project | {ex}");
                    rce.NotifyError(Localization.LocalizeString("Error removing script", 421));
                }
            }
        }

        /// <summary>
        /// Removes a resource by Id after the user confirms, using its own prompt and error
        /// strings.
        /// </summary>
        public static void RemoveResource(RCE rce, IProject project, ProjectResource resource) 
        {
            if (project is null || resource is null)
                return;

            var dialogText = string.Format(Localization.LocalizeString("Are you sure you want to delete \"{0}\"?", 513), resource.Title);
            if (DialogResult.Yes == rce.PromptQuestion(dialogText, MessageBoxType.Question))
            {
                try
                {
                    project.Resources.Remove(resource.Id);
                    RhinoCode.Logger.Info($"Removed {resource} from active project");
                }
                catch (Exception ex)
                {
                    RhinoCode.Logger.Error($"Error removing resource with id {resource.Id} from active project | {ex}");
                    rce.NotifyError(Localization.LocalizeString("Error removing item", 514));
                }
            }
        }

        /// <summary>
        /// Existing writable storage is stored in place, and that branch returns false even when it
        /// succeeds. Missing or read-only storage instead prompts for new storage, using the
        /// server's filters and the project name as the default. The method returns true only when
        /// new storage was chosen and written. Example: with read-only storage the user cancels,
        /// Store returns null, and the result is false.
        /// </summary>
        public static bool SaveProject(RCE rce, IStorageSite site, IProject project)
        {
            var storage = project.Storage;
            if (storage != null && !storage.IsReadOnly)
            {
                try
                {
                    project.Store();
                }
                catch (ProjectReadOnlyStorageException ex)
                {
                    RhinoCode.Logger.Error($"Error storing project to readonly storage | {ex}");
                    // For read-only storage the exception's own message is shown instead of a
                    // generic one.
                    rce.NotifyError(ex.Message);
                }
                catch (Exception ex)
                {
                    RhinoCode.Logger.Error($"Error storing project | {ex}");
                    rce.NotifyError(Localization.LocalizeString("Error saving project", 422));
                }
            }
            else
            {
                try
                {
                    using (var context = site.Open(rce, ThemeRegistry.StorageSiteTheme))
                    {
                        var saveAsStorage = context.Store(project.Server.StorageFilters, Localization.LocalizeString("Save Project", 98), project.Identity.Name);
                        if (saveAsStorage != null)
                        {
                            project.Store(saveAsStorage);
                            return true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    RhinoCode.Logger.Error($"Error saving project | {ex}");
                    rce.NotifyError(Localization.LocalizeString("Error saving project", 99));
                }
            }

            return false;
        }

        /// <summary>
        /// Always prompts for new storage, whatever the current storage is. It returns true only
        /// when a location was chosen and the project was stored there.
        /// </summary>
        public static bool SaveProjectAs(RCE rce, IStorageSite site, IProject project)
        { 
            try
            {
                using (var context = site.Open(rce, ThemeRegistry.StorageSiteTheme))
                {
                    var saveAsStorage = context.Store(project.Server.StorageFilters, Localization.LocalizeString("Save Project As", 592), project.Identity.Name);
                    if (saveAsStorage != null)
                    {
                        project.Store(saveAsStorage);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                RhinoCode.Logger.Error($"Error saving project as | {ex}");
                rce.NotifyError(Localization.LocalizeString("Error saving project", 99));
            }

            return false;
        }
        

        public override void UpdateState(RCE rce)
        {
            // The base rules run first, and the switch below can only narrow their result.
            base.UpdateState(rce);

            var currentState = rce.ActiveState.CurrentState;
            switch (currentState)
            {
                case EditorState.Idling:
                case EditorState.EditingCode:
                    Enabled = Enabled && rce.ActiveState.HasProject;
                    break;
                default:
                    // Any state other than Idling or EditingCode disables the command, even if a
                    // project is loaded.
                    Enabled = false;
                    break;
            }
        }

        /// <summary>
        /// Builds the context menu for adding to a project. It has three groups separated by
        /// separators: one item per path under the project's first path, one library item per
        /// editable language, and a single item for shared resources.
        /// </summary>
        public sealed class ProjectAddMenu : CommandContextMenu
        {
            public Template? Template { get; private set; }
            public ProjectAddMenu(RCE rce, IStorageSite site, IProject project)
            {
                // LINQ First throws when the project has no paths, so the menu requires at least
                // one path.
                foreach (var path in project.Traverse(project.GetPaths().First()).GetPaths())
                {
                    var pathMenu = new CommandMenuItem(string.Empty)
                    {
                        Text = string.Format(Localization.LocalizeString("Add {0}", 473), path.Uri.GetEndpointTitle()),
                        ToolTip = Localization.LocalizeString("Add script to project", 507)
                    };
                    // In C# each foreach iteration gets a fresh path variable, so every menu item
                    // adds into its own path.
                    pathMenu.Click += (s, e) => WithProjectCommand.AddManyItem(rce, site, project, path);

                    if (ThemeRegistry.ActiveTheme.TryGetIcon(project, path, out var icon, IconStyle.Default, IconSize.Compact))
                        pathMenu.Image = icon;

                    Items.Add(pathMenu);
                }

                Items.Add(new SeparatorMenuItem());

                // The second group has one "Add Library" item per editable language. Clicking an
                // item prompts for the library file.
                var languages = RCE.EditableLanguages;
                foreach (var language in languages)
                {
                    var sharedMenu = new CommandMenuItem(string.Empty)
                    {
                        Text = string.Format(Localization.LocalizeString("Add {0} Library", 523), language.Id.GetTitle()),
                        ToolTip = Localization.LocalizeString("Add shared library to project", 540)
                    };
                    sharedMenu.Click += (s, e) => WithProjectCommand.AddLibrary(rce, site, project, language);

                    if (ThemeRegistry.ActiveTheme.TryGetIcon(language.Id, out var icon, IconStyle.Default, IconSize.Compact))
                        sharedMenu.Image = icon;

                    Items.Add(sharedMenu);
                }

                Items.Add(new SeparatorMenuItem());

                // This is the only item built with a non-empty identifier, and the only one on
                // which UpdateTheme is called after it is added.
                var sharedResourceMenu = new CommandMenuItem("editor.browsers.folder.data")
                {
                    Text = Localization.LocalizeString("Add Shared/", 551),
                    ToolTip = Localization.LocalizeString("Add shared resource(s) to project", 591)
                };
                sharedResourceMenu.Click += (s, e) => WithProjectCommand.AddManyResource(rce, site, project);
                Items.Add(sharedResourceMenu);
                sharedResourceMenu.UpdateTheme();
            }
        }
    }
}
