/*
 * Opens the selected template's stored file for editing, without adding it to the recent list.
 * Opening errors are logged and shown as a notification instead of being propagated.
 */
using System;
using System.Threading.Tasks;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.templatesOpenTemplateItem", Eto.Forms.Keys.None, true, false)]
    internal sealed class TemplatesOpenTemplateItemCommand : WithExplorerCommand
    {
        public TemplatesOpenTemplateItemCommand() : base()
        {
            Title = Localization.LocalizeString("Open Selected Template", 114);
            Description = Localization.LocalizeString("Open selected template to edit", 115);
        }

        public override Task ExecuteWith(RCE rce)
        {
            if (rce.Browser.Templates.SelectedCode is Template template)
            {
                // A failure to open is caught here, so the command always completes normally.
                try
                {
                    // The stored file itself, not the copy a stored template creates.
                    OpenItem(rce, new StorageEntry(template.Uri), new AddOptions { AddToRecent = false });
                }
                catch (Exception ex)
                {
                    RhinoCode.Logger.Error($"Error opening template item | {ex}");
                    rce.NotifyError(Localization.LocalizeString("Error opening template item", 351));
                }
            }

            return Task.CompletedTask;
        }

        /// <inheritdoc cref="Command.UpdateState(RCE)"/>
        public override void UpdateState(RCE rce)
        {
            // The base UpdateState is not called, so enablement depends only on a template being
            // selected.
            Enabled = rce.Browser.Templates.HasSelectedCode;
        }
    }
}
