/*
 * Implements "go to line or line:column" for the active script. Run with arguments and active
 * code, ExecuteWith moves that code's editor to the stored position. Otherwise it prompts, passing
 * itself as the selector. CanSelect validates the typed text, and Select parses it and re-enters
 * through Execute(args). A trailing colon is completed to column 1 before any parse.
 */
using RhinoCodeEditor.Attributes;
using Rhino.Runtime.Code.Text;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;
using static Rhino.UI.Localization;
using System.Threading.Tasks;
using RhinoCodeEditor.Dialogs;
using System;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.gotoCodeLine", Keys.Control | Keys.G, false, true)]
    sealed class GoToCodeCommand : WithCodeCommand,
        ICommandWithArgs<GoToCodeCommand.GoToCodeCommandArgs>, IPromptGetValueSelector
    {
        /// <summary>
        /// Carries the parsed target position from Select, through Execute, to ExecuteWith.
        /// </summary>
        public readonly struct GoToCodeCommandArgs
        {
            public TextPosition Position { get; }

            public GoToCodeCommandArgs(TextPosition position) => 
                Position = position;
        }


        #region Actions

        public Result CanSelect(string value)
        {
            if (value.EndsWith(new string(':' ,1)))
                value += 1;

            if (TextPosition.TryParse(value, out var _))
                return Result.Ok;

            // Text that still does not parse fails, carrying the prompt string so the expected
            // format can be shown again.
            return Result.Fail(Prompt);
        }

        public void Select(string value)
        {
            // Same normalization as CanSelect, so text accepted there parses the same way here.
            if (value.EndsWith(new string(':', 1)))
                value += 1;

            // Unparsable text is dropped without running the command.
            if (TextPosition.TryParse(value, out var position))
                Execute(new GoToCodeCommandArgs(position));
        }

        public GoToCodeCommand()
        {
            Title = LocalizeString("Go To Line:Column", 172);
            Description = LocalizeString("Go to line:column on active script", 173);
        }

        #endregion

        #region Overrides

        /// <summary>
        /// {0} is filled with ':', giving examples like "12 or 12:20" in the localized prompt.
        /// </summary>
        public string Prompt { get; } =
            string.Format(LocalizeString(
                "Enter line or line{0}column number e.g. (12 or 12{0}20)"
                , 53), ':');

        /// <summary>
        /// Explicit interface property; ExecuteWith reads it through a cast to the interface.
        /// </summary>
        GoToCodeCommandArgs? ICommandWithArgs<GoToCodeCommandArgs>.Arguments
        {
            get;
            set;
        }

        public void Execute(GoToCodeCommandArgs args)
        {
            // The provider is built from this command and the arguments and is disposed only when
            // this method returns, so it brackets the whole base.Execute call.
            using var ___ = new ArgsProvider<GoToCodeCommandArgs>(this, args);
            base.Execute();
        }

        public override async Task ExecuteWith(RCE rce)
        {
            // If Arguments is null, or there is no active code, control falls through to the
            // prompt below instead of navigating.
            if (((ICommandWithArgs<GoToCodeCommandArgs>)this).Arguments is { } args)
            {
                if (rce.ActiveState.ActiveCode?.Code is { } code)
                {
                    await rce.Codes.Editors.Goto(code, args.Position);
                    return;
                }
            }

            await rce.PromptGetValueAsync(this);
        }
        #endregion
    }
}
