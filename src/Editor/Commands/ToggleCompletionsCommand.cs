/*
 * Flips language auto-completion for the language of the code in the active edit context. It reads
 * that language's current editor option and hands the negated value to the active options.
 */
using Eto.Forms;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Commands;
using System.Threading.Tasks;
using static Rhino.UI.Localization;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.toggleCompletions", Keys.None, true, true)]
    sealed class ToggleCompletionsCommand : WithCodeCommand
    {
        public ToggleCompletionsCommand()
        {
            Title = LocalizeString("Toggle Completions", 182);
            Description = LocalizeString("Enable or disable language auto-completion", 183);
        }

        #region Overrides

        public override Task ExecuteWith(RCE rce)
        {
            // This command expects an active edit context with code, since the chain is
            // dereferenced without any checks. The option read below is the one for this language
            // id.
            var language = rce.Codes.Editors.ActiveEditContext.Code.Language.Id;
            var currentOptions = rce.ActiveOptions.GetEditorOptions(language);
            var completion = currentOptions.Completion;
            // "!completion ?? false" negates the nullable value first, so an unset option (null) ends up
            // off, not on.
            rce.ActiveOptions.ToggleCompletion(!completion ?? false);
            return Task.CompletedTask;
        }

        #endregion
    }
}
