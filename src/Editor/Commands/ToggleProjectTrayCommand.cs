/*
 * Applies tray toggling to the Project tray, but here enabling depends on the active state having
 * a project.
 */
using Rhino.UI;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Editor.Panels;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.toggleProjectTray")]
    internal sealed class ToggleProjectTrayCommand : BrowserTrayToggleCommand
    {
        public override StateScope StateScope { get; protected set; } = Editor.StateScope.AnyEditor;
        public ToggleProjectTrayCommand() : base(BrowsersTray.Project)
        {
            Title = Localization.LocalizeString("Toggle Project Panel", 41);
            Description = Localization.LocalizeString("Toggle project panel", 42);
        }

        public override void UpdateState(RCE rce)
        {
            base.UpdateState(rce);
            // This replaces the base's Enabled value outright, so only HasProject decides whether
            // the command is enabled. The highlight computed by the base still applies.
            Enabled = rce.ActiveState.HasProject;
        }
    }
}
