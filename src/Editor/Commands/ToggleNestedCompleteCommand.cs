/*
 * Toggles autocompletion inside function signature help for the active script's language. The
 * value is the Nested flag of the language's completion options. Both update overrides run the
 * base update and then SetHighlighted, so the highlight tracks state and option changes.
 */
using Eto.Forms;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Commands;
using System.Threading.Tasks;
using static Rhino.UI.Localization;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.toggleNestedComplete", Keys.None, true, true)]
    sealed class ToggleNestedCompleteCommand : WithCodeCommand
    {
        public ToggleNestedCompleteCommand()
        {
            Title = LocalizeString("Toggle Autocomplete in Function Help", 364);
            Description = LocalizeString("Enable or disable autocompletion during function signature completion", 387);
        }

        public override OptionsScope OptionsScope { get; protected set; } = OptionsScope.EditingOptions;
        /// <summary>
        /// Subscribes to editing options and to current-state, active-code and preview changes.
        /// </summary>
        public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange | StateScope.ActiveCodeChange | StateScope.PreviewChanged;

        #region Overrides

        public override Task ExecuteWith(RCE rce)
        {
            if (rce.ActiveState.ActiveCode?.Code is { } code)
            {
                var editorOptions = rce.ActiveOptions.GetEditorOptions(code.Language.Id);
                // The flag is read per language. An unset value negates to null and the ?? turns
                // it into false.
                rce.ActiveOptions.ToggleNestedComplete(!editorOptions.CompleteOptions.Nested ?? false);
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
            // Does nothing without active code, so Highlighted keeps its last value.
            if (rce.ActiveState.ActiveCode?.Code is { } code)
            {
                var editorOptions = rce.ActiveOptions.GetEditorOptions(code.Language.Id);
                // Unset reads as false here, whereas line numbers, minimap and white spaces treat
                // unset as true.
                Highlighted = editorOptions.CompleteOptions.Nested ?? false;
            }
        }

        #endregion
    }
}
