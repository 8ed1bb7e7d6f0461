/*
 * Applies the tray toggling of BrowserTrayToggleCommand to the Examples tray and adds only a
 * localized title and description. Execution, enabling and highlighting all come from the base
 * class.
 */
using Rhino.UI;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Editor.Panels;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.toggleExamplesTray")]
    internal sealed class ToggleExamplesTrayCommand : BrowserTrayToggleCommand
    {
        public ToggleExamplesTrayCommand() : base(BrowsersTray.Examples)
        {
            Title = Localization.LocalizeString("Toggle Examples Panel", 35);
            Description = Localization.LocalizeString("Toggle examples panel", 36);
        }
    }
}
