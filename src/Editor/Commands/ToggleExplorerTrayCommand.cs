/*
 * Applies tray toggling to the Explorer tray and adds one rule on top of the base checks for
 * initialization and whether the tray can be activated: the command is disabled when the editor
 * was launched embedded.
 */
using Rhino.UI;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Editor.Panels;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.toggleExplorerTray")]
    internal sealed class ToggleExplorerTrayCommand : BrowserTrayToggleCommand
    {
        public ToggleExplorerTrayCommand() : base(BrowsersTray.Explorer)
        {
            Title = Localization.LocalizeString("Toggle Explorer Panel", 37);
            Description = Localization.LocalizeString("Toggle explorer panel", 38);
        }

        public override void UpdateState(RCE rce)
        {
            base.UpdateState(rce);
            // Combining with the base result keeps the Initializing and CanActivateTray checks in
            // force.
            Enabled = Enabled && !rce.LaunchOptions.Embedded;
        }
    }
}
