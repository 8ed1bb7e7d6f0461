/*
 * Shows or hides spaces and tabs for the active script's language and keeps Highlighted in line
 * with that option. Both update overrides call the base first and then SetHighlighted, and both do
 * nothing when no code is active.
 */
using Eto.Forms;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Commands;
using System.Threading.Tasks;
using static Rhino.UI.Localization;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.toggleWhitespaces", Keys.None, true, true)]
    sealed class ToggleWhiteSpacesCommand : WithCodeCommand
    {
        public ToggleWhiteSpacesCommand()
        {
            Title = LocalizeString("Toggle White Spaces", 190);
            Description = LocalizeString("Show or hide spaces and tabs", 191);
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
                // An unset option is written as false. Because Highlighted shows unset as true,
                // the first toggle hides white space that appeared shown.
                rce.ActiveOptions.ToggleWhiteSpaces(!editorOptions.WhiteSpaces ?? false);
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
            // Highlighted is left unchanged when there is no active code.
            if (rce.ActiveState.ActiveCode?.Code is { } code)
            {
                var editorOptions = rce.ActiveOptions.GetEditorOptions(code.Language.Id);
                Highlighted = editorOptions.WhiteSpaces ?? true;
            }
        }

        #endregion
    }
}
