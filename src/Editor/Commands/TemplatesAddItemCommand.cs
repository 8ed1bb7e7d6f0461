/*
 * Adds a new template to the templates browser's library when that library supports modification.
 * It opens the explorer add menu at the selected path, or at the library's first path. When the
 * menu supplies new script data, that data is opened as a stored template. Errors while opening
 * are logged and shown to the user instead of being propagated.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Editor.Dialogs;
using RhinoCodeEditor.Editor.Panels.Browsers;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.templatesAddItem", Eto.Forms.Keys.None, true, false)]
    internal sealed class TemplatesAddItemCommand : WithExplorerCommand
    {
        public TemplatesAddItemCommand() : base()
        {
            Title = Localization.LocalizeString("Add New Template", 108);
            Description = Localization.LocalizeString("Add new template script", 109);
        }

        public override Task ExecuteWith(RCE rce)
        {
            // Libraries that cannot be modified are skipped silently; UpdateState also keeps the
            // command disabled for them.
            if (rce.Browser.Templates.Library is IStorageSiteMutableLibrary storedLib)
            {
                // Without a selected path the first library path is used. First requires GetPaths
                // to return at least one path.
                var path = rce.Browser.Templates.SelectedPath ?? storedLib.GetPaths().First();
                // The callback runs when the menu delivers script data, after this method has
                // already returned.
                new ExplorerAddMenu(rce, storedLib, path, scriptData =>
                {
                    try
                    {
                        // The stored template is tied to the library's base. AddAfterActive false
                        // controls where the new item is placed among open items.
                        OpenItem(rce, new StoredTemplate(scriptData, storedLib.Base), new AddOptions { AddAfterActive = false });
                    }
                    catch (Exception ex)
                    {
                        RhinoCode.Logger.Error($"Error opening new template item | {ex}");
                        rce.NotifyError(Localization.LocalizeString("Error opening new template item", 350));
                    }
                }).Show();
            }

            return Task.CompletedTask;
        }

        /// <inheritdoc cref="Command.UpdateState(RCE)"/>
        public override void UpdateState(RCE rce)
        {
            base.UpdateState(rce);
            // Requires a modifiable storage library that is also not marked read-only.
            Enabled &= rce.Browser.Templates.IsStorageSiteMutableLibrary
                       && !rce.Browser.Templates.IsReadOnly;
        }
    }
}
