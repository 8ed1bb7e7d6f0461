/*
 * Restores the active script to one of the states its storage recorded. Invoked without arguments,
 * the command lists the stored states newest first as a picker made of instances of itself. Each
 * of those is built with one state and so carries that state as its Arguments, and running a
 * picked instance calls Restore on the code directly. Arguments can also be supplied for a single
 * call through Execute(RevertToStateArgs), which sets them only while the base execution runs.
 */
using System.Linq;
using System.Threading.Tasks;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Dialogs;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.revertStateCode", forceId: true, namespacePrefix: true)]
    sealed class CodeRevertToStateCommand : WithCodeWriteCommand,
        ICommandWithArgs<CodeRevertToStateCommand.RevertToStateArgs>
    {
        /// <summary>
        /// Represents a specific state of code to revert to
        /// </summary>
        public readonly struct RevertToStateArgs
        {
            public StorageState State { get; }

            public RevertToStateArgs(StorageState state)
            {
                State = state;
            }
        }

        sealed class RevertToStatePromptItem : CommandPromptItem
        {
            readonly Label _filePathLabel;

            public RevertToStatePromptItem(CodeRevertToStateCommand command) : base(command)
            {
                _filePathLabel = new Label { TextColor = SystemColors.DisabledText, TextAlignment = TextAlignment.Left };

                // Arguments are read once at construction, so an instance made without a state
                // shows an empty title and path unless an ArgsProvider is active at that moment.
                var args = ((ICommandWithArgs<RevertToStateArgs>)command).Arguments;
                if ((args is not null) && (args.Value.State is { } state))
                {
                    m_titleLabel.Text = command.Title;
                    _filePathLabel.Text = $"({state.Uri})";
                }

                m_layout = new TableLayout
                {
                    Spacing = new Size(Themes.Theme.LayoutSpacing, 0),
                    Padding = new Padding(Themes.Theme.LayoutPadding, 5),
                    Rows =
                    {
                        new TableRow
                        {
                            Cells =
                            {
                                m_imageContainer,
                                m_titleLabel,
                                _filePathLabel
                            }
                        }
                    }
                };

                Content = m_layout;
            }
        }

        /// <inheritdoc />
        RevertToStateArgs? ICommandWithArgs<RevertToStateArgs>.Arguments { get; set; }

        /// <inheritdoc />
        public void Execute(RevertToStateArgs args)
        {
            // ArgsProvider clears Arguments when disposed, after base.Execute returns, so a later
            // plain run prompts again.
            using var context = new ArgsProvider<RevertToStateArgs>(this, args);
            base.Execute();
        }

        public CodeRevertToStateCommand()
        {
            Title = Localization.LocalizeString("Revert To State", 288);
            Description = Localization.LocalizeString("Revert active script to specific state", 289);
        }

        public CodeRevertToStateCommand(StorageState state)
        {
            // The title starts with the state's time of day; events other than the three below
            // leave it ending in " - ".
            Title = $"{state.TimeStamp.TimeOfDay} - ";

            switch (state.Event)
            {
                case StorageEvent.ON_LOAD: Title += "Load"; break;
                case StorageEvent.ON_SAVE: Title += "Save"; break;
                case StorageEvent.ON_EXTERNAL_CHANGE: Title += "Changed Outside Of Editor"; break;
            }

            Description = string.Format(Localization.LocalizeString("Revert to {0}", 290), state.TimeStamp);

            ((ICommandWithArgs<RevertToStateArgs>)this).Arguments = new RevertToStateArgs(state);
            Enabled = true;
        }

        public override CommandPromptItem CreatePromptItem() => new RevertToStatePromptItem(this);

        /// <inheritdoc/>
        public override async Task ExecuteWith(RCE rce)
        {
            var code = rce.ActiveState.ActiveCode.Code;

            // A state-bound instance restores immediately without prompting.
            if (((ICommandWithArgs<RevertToStateArgs>)this).Arguments is { } args)
            {
                code.Restore(args.State);
                return;
            }

            // More than one state is required; with zero or one state, or null States, the user is
            // warned that the script has not been saved.
            if (code.Storage.States is { } states && states.Count() > 1)
            {
                var restoreStates = states.OrderByDescending(s => s.TimeStamp).Select(s => new CodeRevertToStateCommand(s));

                await rce.PromptPickDynamicCommandAsync<CodeRevertToStateCommand>(restoreStates);
                return;
            }

            rce.NotifyWarning(Localization.LocalizeString("Script has not been saved yet", 291));
        }
    }
}
