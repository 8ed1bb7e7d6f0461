/*
 * Creates a new script from the selected template and opens it. Any step that yields no result
 * ends the command without opening anything.
 */
using System.Threading.Tasks;
using Rhino.Runtime.Code;
using Rhino.UI;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.templatesOpenItem", Eto.Forms.Keys.None, true, false)]
    internal sealed class TemplatesOpenItemCommand : WithExplorerCommand
    {
        public TemplatesOpenItemCommand() : base()
        {
            Title = Localization.LocalizeString("New Script From Template", 112);
            Description = Localization.LocalizeString("Create new script from selected template", 113);
        }

        public override Task ExecuteWith(RCE rce)
        {
            // Three steps run in order: the selection must be a Template, it must create a Code,
            // and GetCode must return a Code.
            if (rce.Browser.Templates.SelectedCode is Template template
                && template.CreateCode() is Code code
                && GetCode(rce, code) is Code saved)
            {
                OpenCode(rce, saved);
            }

            return Task.CompletedTask;
        }

        /// <inheritdoc cref="Command.UpdateState(RCE)"/>
        public override void UpdateState(RCE rce)
        {
            base.UpdateState(rce);
            // Plain assignment replaces the base result, so only having a selected template
            // matters.
            Enabled = rce.Browser.Templates.HasSelectedCode;
        }
    }
}
