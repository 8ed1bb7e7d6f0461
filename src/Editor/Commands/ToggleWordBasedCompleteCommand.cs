/*
 * Toggles autocompletion of words already used in the script, via the WordBased flag of the active
 * language's completion options. Both update overrides run the base update and then resync
 * Highlighted from that flag.
 */
using Eto.Forms;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Commands;
using System.Threading.Tasks;
using static Rhino.UI.Localization;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.toggleWordBasedComplete", Keys.None, true, true)]
    sealed class ToggleWordBasedCompleteCommand : WithCodeCommand
    {
        public ToggleWordBasedCompleteCommand()
        {
            Title = LocalizeString("Toggle Word-based Autocomplete", 511);
            Description = LocalizeString("Enable or disable autocompletion of words used in the script", 530);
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
                // The negation of a nullable bool keeps null, so "?? false" maps unset to false,
                // and true or false simply flip.
                rce.ActiveOptions.ToggleWordBasedComplete(!editorOptions.CompleteOptions.WordBased ?? false);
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
            // Without active code the method returns with Highlighted unchanged.
            if (rce.ActiveState.ActiveCode?.Code is { } code)
            {
                var editorOptions = rce.ActiveOptions.GetEditorOptions(code.Language.Id);
                // Unset counts as off, matching the value a toggle from unset writes.
                Highlighted = editorOptions.CompleteOptions.WordBased ?? false;
            }
        }

        #endregion
    }
}
