/*
 * Shows or hides the whole browser side panel and is bound to Application+B. It simply flips
 * ActiveOptions.ShowBrowser, whichever tray is active. UpdateOptions mirrors that flag in the
 * highlight, and UpdateState enables the command in every editor state except Initializing.
 */
using Rhino.UI;
using Eto.Forms;
using RhinoCodeEditor.Attributes;
using System.Threading.Tasks;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.toggleBrowser", Keys.Application | Keys.B)]
    internal sealed class ToggleBrowserCommand : BaseCommand
    {
        public override OptionsScope OptionsScope { get; protected set; } = Editor.OptionsScope.LayoutOptions;
        public override StateScope StateScope { get; protected set; } = Editor.StateScope.AnyEditor;
        public ToggleBrowserCommand()
        {
            Title = Localization.LocalizeString("Toggle Browser", 120);
            Description = Localization.LocalizeString("Toggle browser side panel", 121);
        }
        public override Task ExecuteWith(RCE rce)
        {
            // Unlike the tray commands, this leaves ActiveBrowser untouched, so showing the
            // browser again brings back the tray that was last used.
            rce.ActiveOptions.ShowBrowser = !rce.ActiveOptions.ShowBrowser; 
            return Task.CompletedTask;
        }
        public override void UpdateOptions(RCE rce)
        {
            Highlighted = rce.ActiveOptions.ShowBrowser;
        }
        public override void UpdateState(RCE rce)
        {
            if (rce.ActiveState.CurrentState is EditorState.Initializing)
                Enabled = false;
            else Enabled = true;
        }
    }
}
