/*
 * Changes or clears the directory the templates browser shows, with undo support. ExecuteWith lets
 * the user pick a storage site and a folder, records the old and new directories in an action,
 * then switches. SwitchTo sets the directory and shows the browser only when a directory is set.
 * The public Action type is also reused by the clear command.
 */
using System;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.templatesChangeDir", Eto.Forms.Keys.None, true, true)]
    internal sealed class TemplatesChangeDirectoryCommand : WithEditorReadyNotEmbeddedCommand
    {
        public sealed class Action : CommandAction
        {
            private static readonly string s_name = Localization.LocalizeString("Explore Templates {0}", 657);
            private static readonly string s_clear = Localization.LocalizeString("Clear Templates", 658);
            /// <summary>
            /// Directory restored on undo; it may be null when no directory was set before.
            /// </summary>
            private readonly Uri? _undoTo;
            private readonly Uri? _redoTo;

            /// <summary>
            /// Switching to no folder is named as a clear.
            /// </summary>
            public Action(Uri? undoTo, Uri? redoTo)
                : base(redoTo is null ? s_clear : string.Format(s_name, redoTo.GetEndpointTitle()))
            {
                _undoTo = undoTo;
                _redoTo = redoTo;
            }

            /// <summary>
            /// Redo and Undo both go through SwitchTo, so browser visibility follows the target
            /// directory.
            /// </summary>
            public override Task Redo(RCE rce) =>
                SwitchTo(rce, _redoTo);

            public override Task Undo(RCE rce) =>
                SwitchTo(rce, _undoTo);
        }

        /// <summary>
        /// Shared by execution and by the action. A null directory hides the browser and a non-null
        /// one shows it.
        /// </summary>
        private static Task SwitchTo(RCE rce, Uri? directoryUri)
        {
            rce.ActiveState.TemplatesDirectory = directoryUri;
            rce.ActiveOptions.ShowBrowser = directoryUri != null;

            return Task.CompletedTask;
        }

        public TemplatesChangeDirectoryCommand() : base()
        {
            Title = Localization.LocalizeString("Change Templates Directory", 110);
            Description = Localization.LocalizeString("Change templates directory", 111);
        }

        public override async Task ExecuteWith(RCE rce)
        {
            if (await rce.SelectStorageSiteWhereCanOpenAsync<Eto.Forms.Form>() is IStorageSite storageSite)
            {
                // The storage context stays open until the method returns, which covers the folder
                // prompt and the switch.
                using var ctx = storageSite.Open(rce, ThemeRegistry.StorageSiteTheme);
                // If the folder prompt returns nothing, no action is pushed and the directory
                // stays the same.
                if (ctx.GetPath(Localization.LocalizeString("Select Templates Directory", 508)) is Uri storedFolder)
                {
                    // The current directory is captured before switching so that undo can restore
                    // it.
                    rce.Actions.Push(new Action(rce.ActiveState.TemplatesDirectory, storedFolder));
                    await SwitchTo(rce, storedFolder);
                }
            }
        }
    }
}
