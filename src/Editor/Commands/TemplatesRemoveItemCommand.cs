/*
 * Removes the selected template through the inherited removal helper. It is enabled only for a
 * modifiable, non-read-only library with a selection.
 */
using System.Threading.Tasks;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.templatesRemoveItem", Eto.Forms.Keys.None, true, false)]
    internal sealed class TemplatesRemoveItemCommand : WithExplorerCommand
    {
        public TemplatesRemoveItemCommand() : base()
        {
            Title = Localization.LocalizeString("Remove Selected Template", 116);
            Description = Localization.LocalizeString("Remove selected template", 117);
        }

        public override Task ExecuteWith(RCE rce)
        {
            // The as-cast yields null for libraries that cannot be modified; UpdateState keeps the
            // command disabled in that case.
            RemoveItem(rce, rce.Browser.Templates.Library as IStorageSiteMutableLibrary, rce.Browser.Templates.SelectedCode);
            return Task.CompletedTask;
        }

        public override void UpdateState(RCE rce)
        {
            base.UpdateState(rce);
            // All three conditions must hold on top of the base enablement.
            Enabled &= rce.Browser.Templates.IsStorageSiteMutableLibrary
                       && !rce.Browser.Templates.IsReadOnly
                       && rce.Browser.Templates.HasSelectedCode;
        }
    }
}
