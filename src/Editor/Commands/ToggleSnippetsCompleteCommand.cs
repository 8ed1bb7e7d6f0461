/*
 * Toggles snippet suggestions during autocompletion for the active script's language, using the
 * Snippets flag of its completion options. UpdateState and UpdateOptions each run the base logic
 * and then resync Highlighted from that flag.
 */
using Eto.Forms;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Commands;
using System.Threading.Tasks;
using static Rhino.UI.Localization;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.toggleSnippetsComplete", Keys.None, true, true)]
    sealed class ToggleSnippetsCompleteCommand : WithCodeCommand
    {
        public ToggleSnippetsCompleteCommand()
        {
            Title = LocalizeString("Toggle Snippets in Autocomplete", 720);
            Description = LocalizeString("Enable or disable suggesting snippets during autocompletion", 721);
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
                // Traced values: true goes to false, false goes to true, and unset goes to false.
                rce.ActiveOptions.ToggleSnippetsComplete(!editorOptions.CompleteOptions.Snippets ?? false);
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
            // With no active code, nothing is read and Highlighted stays as before.
            if (rce.ActiveState.ActiveCode?.Code is { } code)
            {
                var editorOptions = rce.ActiveOptions.GetEditorOptions(code.Language.Id);
                // Unset shows as not highlighted, the same default that the toggle produces from
                // unset.
                Highlighted = editorOptions.CompleteOptions.Snippets ?? false;
            }
        }

        #endregion
    }
}
