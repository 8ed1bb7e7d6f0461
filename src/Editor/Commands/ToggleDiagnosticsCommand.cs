/*
 * Flips language diagnostics (linting) by reading the current value for the active edit context's
 * language and writing its negation through the active options.
 */
using Eto.Forms;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Commands;
using System.Threading.Tasks;
using static Rhino.UI.Localization;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.toggleDiagnostics", Keys.None, true, true)]
    sealed class ToggleDiagnosticsCommand : WithCodeCommand
    {
        public ToggleDiagnosticsCommand()
        {
            Title = LocalizeString("Toggle Diagnostics", 184);
            Description = LocalizeString("Enable or disable language diagnostics (linting)", 185);
        }

        #region Overrides

        public override Task ExecuteWith(RCE rce)
        {
            var language = rce.Codes.Editors.ActiveEditContext.Code.Language.Id;
            var currentOptions = rce.ActiveOptions.GetEditorOptions(language);
            var diagnostics = currentOptions.Diagnostics;
            // The nullable negation maps true to false and false to true. An unset value becomes
            // false.
            rce.ActiveOptions.ToggleDiagnostics(!diagnostics ?? false);
            return Task.CompletedTask;
        }

        #endregion
    }
}
