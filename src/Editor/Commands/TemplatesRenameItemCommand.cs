/*
 * Renames the selected template through the inherited rename helper. It is enabled only for a
 * modifiable, non-read-only library with a selection.
 */
using System.Threading.Tasks;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.templatesRenameItem", Eto.Forms.Keys.None, true, false)]
    internal sealed class TemplatesRenameItemCommand : WithExplorerCommand
    {
        public TemplatesRenameItemCommand() : base()
        {
            Title = Localization.LocalizeString("Rename Selected Template", 118);
            Description = Localization.LocalizeString("Rename selected template", 119);
        }

        public override Task ExecuteWith(RCE rce)
        {
            // A library that cannot be modified is passed as null; UpdateState keeps the command
            // disabled in that case.
            RenameItem(rce, rce.Browser.Templates.Library as IStorageSiteMutableLibrary, rce.Browser.Templates.SelectedCode);
            return Task.CompletedTask;
        }

        public override void UpdateState(RCE rce)
        {
            base.UpdateState(rce);
            // The same three conditions as removal are combined with the base enablement.
            Enabled &= rce.Browser.Templates.IsStorageSiteMutableLibrary
                       && !rce.Browser.Templates.IsReadOnly
                       && rce.Browser.Templates.HasSelectedCode;
        }
    }
}
