/*
 * Shows, hides or switches the side browser for the one tray that each subclass passes to the
 * constructor. By default ExecuteWith takes the inverse of ActiveOptions.ShowBrowser as the new
 * visibility. When Execute(args) was used, ArgsProvider exposes the arguments through the
 * interface property during base.Execute, and args.Show is used instead. Choosing a tray that is
 * not active only makes sure the browser is visible, while choosing the active tray again applies
 * the computed visibility. UpdateOptions and UpdateState highlight the command only while its tray
 * is current and the browser is shown.
 */
using System.Threading.Tasks;
using RhinoCodeEditor.Editor.Panels;

namespace RhinoCodeEditor.Editor.Commands
{
    internal abstract class BrowserTrayToggleCommand : BaseCommand, ICommandWithArgs<EditorLayoutToggleArgs>
    {
        public BrowsersTray Tray { get; }
        public override OptionsScope OptionsScope { get; protected set; } = Editor.OptionsScope.Any;
        public override StateScope StateScope { get; protected set; } = Editor.StateScope.AnyEditor;

        EditorLayoutToggleArgs? ICommandWithArgs<EditorLayoutToggleArgs>.Arguments { get; set; }

        public void Execute(EditorLayoutToggleArgs args)
        {
            // The using scope ties these arguments to this single base.Execute call, which is how
            // ExecuteWith can read them through the interface property.
            using (new ArgsProvider<EditorLayoutToggleArgs>(this, args))
                base.Execute();
        }

        public BrowserTrayToggleCommand(BrowsersTray tray) => Tray = tray;


        public override Task ExecuteWith(RCE rce)
        {
            bool show = !rce.ActiveOptions.ShowBrowser;
            if (((ICommandWithArgs<EditorLayoutToggleArgs>)this).Arguments is EditorLayoutToggleArgs args)
                show = args.Show;

            // Example: Explorer is active and the browser is shown, and the Help command runs.
            // ActiveBrowser differs from Help, so ShowBrowser stays true and only the tray
            // changes. Running Help again computes show = false and hides the browser.
            if (rce.ActiveState.ActiveBrowser != Tray)
            {
                if (!rce.ActiveOptions.ShowBrowser)
                    rce.ActiveOptions.ShowBrowser = true;
            }
            else
                rce.ActiveOptions.ShowBrowser = show;

            // This is assigned on every path, including when the browser is hidden, so the last
            // chosen tray is remembered.
            rce.ActiveState.ActiveBrowser = Tray;
            return Task.CompletedTask;
        }


        public override void UpdateOptions(RCE rce)
        {
            Highlighted = Tray == rce.Browser.ActiveTray && rce.ActiveOptions.ShowBrowser;
        }

        public override void UpdateState(RCE rce)
        {
            var activeState = rce.ActiveState;
            var change = activeState.CurrentChange;

            if (activeState.CurrentState == EditorState.Initializing)
                Enabled = false;
            else Enabled = rce.Browser.CanActivateTray(Tray);

            // When the current change switched the browser, the tray is compared with the state's
            // ActiveBrowser; otherwise it is compared with the browser panel's ActiveTray.
            Highlighted = change.ActiveBrowserChanged ? Tray == activeState.ActiveBrowser : Tray == rce.Browser.ActiveTray;
            // The highlight is cleared whenever the browser is hidden, whichever tray matches.
            Highlighted &= rce.ActiveOptions.ShowBrowser;
        }
    }
}
