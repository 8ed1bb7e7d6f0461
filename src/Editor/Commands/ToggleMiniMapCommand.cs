/*
 * Toggles the minimap for the active script's language and mirrors the option in Highlighted. Both
 * update overrides call the base first and then resync the highlight, and nothing changes when
 * there is no active code.
 */
using Eto.Forms;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Commands;
using System.Threading.Tasks;
using static Rhino.UI.Localization;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.toggleMinimap", Keys.None, true, true)]
    sealed class ToggleMiniMapCommand : WithCodeCommand
    {
        public ToggleMiniMapCommand()
        {
            Title = LocalizeString("Toggle Minimap", 188);
            Description = LocalizeString("Show or hide minimap", 189);
        }

        #region Overrides

        public override OptionsScope OptionsScope { get; protected set; } = OptionsScope.EditingOptions;
        /// <summary>
        /// Subscribes to editing options and to current-state, active-code and preview changes.
        /// </summary>
        public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange | StateScope.ActiveCodeChange | StateScope.PreviewChanged;

        public override Task ExecuteWith(RCE rce)
        {
            if (rce.ActiveState.ActiveCode?.Code is { } code)
            {
                var editorOptions = rce.ActiveOptions.GetEditorOptions(code.Language.Id);
                // Worked values: true becomes false, false becomes true, and unset becomes false.
                // That last case is consistent with the highlight showing unset as on.
                rce.ActiveOptions.ToggleMiniMap(!editorOptions.MiniMap ?? false);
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
            // When no code is active, the method leaves Highlighted untouched.
            if (rce.ActiveState.ActiveCode?.Code is { } code)
            {
                var editorOptions = rce.ActiveOptions.GetEditorOptions(code.Language.Id);
                Highlighted = editorOptions.MiniMap ?? true;
            }
        }

        #endregion
    }

}
