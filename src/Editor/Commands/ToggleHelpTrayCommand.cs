/*
 * Toggles the Help tray like the other tray commands and then moves keyboard focus into the help
 * search box. The focus call runs after base.ExecuteWith has finished, including runs that hid the
 * browser.
 */
using Rhino.UI;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Editor.Panels;
using System.Threading.Tasks;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.toggleHelpTray")]
    internal sealed class ToggleHelpTrayCommand : BrowserTrayToggleCommand
    {
        public ToggleHelpTrayCommand() : base(BrowsersTray.Help)
        {
            Title = Localization.LocalizeString("Toggle Help Panel", 39);
            Description = Localization.LocalizeString("Toggle help panel", 40);
        }
        public override async Task ExecuteWith(RCE rce)
        {
            await base.ExecuteWith(rce);
            rce.Browser.Help.FocusSearchBox();
        }
    }
}
