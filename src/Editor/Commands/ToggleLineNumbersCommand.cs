/*
 * Toggles line numbers for the active script's language and keeps the command's Highlighted flag
 * matched to that option. UpdateState and UpdateOptions both run the base update first and then
 * SetHighlighted, so the highlight follows changes of editor state and of options alike.
 */
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Commands;
using System.Threading.Tasks;
using static Rhino.UI.Localization;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.toggleLineNumbers", Eto.Forms.Keys.None, true, true)]
    sealed class ToggleLineNumbersCommand : WithCodeCommand
    {
        public ToggleLineNumbersCommand()
        {
            Title = LocalizeString("Toggle Line Numbers", 333);
            Description = LocalizeString("Show or hide line numbers in script editor", 335);
        }

        #region Overrides

        public override OptionsScope OptionsScope { get; protected set; } = OptionsScope.EditingOptions;
        /// <summary>
        /// Scopes this command to editing options and to current-state, active-code and preview
        /// changes.
        /// </summary>
        public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange | StateScope.ActiveCodeChange | StateScope.PreviewChanged;

        public override Task ExecuteWith(RCE rce)
        {
            if (rce.ActiveState.ActiveCode?.Code is { } code)
            {
                var editorOptions = rce.ActiveOptions.GetEditorOptions(code.Language.Id);
                // An unset option toggles to false. Since the highlight treats unset as true, the
                // first toggle turns visible line numbers off.
                rce.ActiveOptions.ToggleLineNumbers(!editorOptions.LineNumbers ?? false);
            }
            return Task.CompletedTask;
        }

        public override void UpdateState(RCE rce)
        {
            base.UpdateState(rce);
            SetHighlighted(rce);
        }

        public override void UpdateOptions(RCE rce)
        {
            base.UpdateOptions(rce);
            SetHighlighted(rce);
        }

        void SetHighlighted(RCE rce)
        {
            // Without active code, Highlighted keeps its previous value.
            if(rce.ActiveState.ActiveCode?.Code is { } code)
            {
                var editorOptions = rce.ActiveOptions.GetEditorOptions(code.Language.Id);
                Highlighted = editorOptions.LineNumbers ?? true;
            }
        }

        #endregion
    }
}
