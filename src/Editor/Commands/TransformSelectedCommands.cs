/*
 * Five commands that change the letter case of the selected text in the active script, one for
 * each TextCasing value used: camel, lower, snake, title and upper. Each does nothing without
 * active code. Otherwise it awaits the editors' case transform for that code. Each also overrides
 * OptionsScope with an uninitialized auto-property, so the scope sits at the enum's default value.
 */
using RhinoCodeEditor.Attributes;
using Rhino.Runtime.Code.Editing;
using Eto.Forms;
using RhinoCodeEditor.Commands;
using System.Threading.Tasks;
using static Rhino.UI.Localization;

namespace RhinoCodeEditor.Editor.Commands
{
    /// <summary>
    /// Camel case variant. The TextCasing value passed below is the only difference from its
    /// siblings.
    /// </summary>
    [CommandId("editor.transformSelectedToCamel", Keys.None, true, true)]
    sealed class TransformSelectedToCamelCommand : WithCodeCommand
    {
        public TransformSelectedToCamelCommand()
        {
            Title = LocalizeString("Transform To Camel Case", 603);
            Description = LocalizeString("Transform selected text to camel case", 604);
        }

        #region Overrides

        /// <summary>
        /// With no initializer, the scope is default(OptionsScope), unlike the toggle commands,
        /// which set EditingOptions.
        /// </summary>
        public override OptionsScope OptionsScope { get; protected set; }

        public override async Task ExecuteWith(RCE rce)
        {
            // If no code is active the method completes without any edit. Otherwise the transform
            // is awaited, so the command finishes after it.
            if (rce.ActiveState.ActiveCode?.Code is { } code)
                await rce.Codes.Editors.TransformSelectedToCase(code, TextCasing.Camel);
        }

        #endregion
    }

    /// <summary>
    /// Lowercase variant. It passes TextCasing.Lower.
    /// </summary>
    [CommandId("editor.transformSelectedToLower", Keys.None, true, true)]
    sealed class TransformSelectedToLowerCommand : WithCodeCommand
    {
        public TransformSelectedToLowerCommand()
        {
            Title = LocalizeString("Transform To Lowercase", 605);
            Description = LocalizeString("Transform selected text to lowercase", 606);
        }

        #region Overrides

        /// <summary>
        /// Left at the enum's default value, like the other transform commands.
        /// </summary>
        public override OptionsScope OptionsScope { get; protected set; }

        public override async Task ExecuteWith(RCE rce)
        {
            // Skips the transform when there is no active code.
            if (rce.ActiveState.ActiveCode?.Code is { } code)
                await rce.Codes.Editors.TransformSelectedToCase(code, TextCasing.Lower);
        }

        #endregion
    }

    /// <summary>
    /// Snake case variant. It passes TextCasing.Snake.
    /// </summary>
    [CommandId("editor.transformSelectedToSnake", Keys.None, true, true)]
    sealed class TransformSelectedToSnakeCommand : WithCodeCommand
    {
        public TransformSelectedToSnakeCommand()
        {
            Title = LocalizeString("Transform To Snake Case", 607);
            Description = LocalizeString("Transform selected text to snake case", 608);
        }

        #region Overrides

        /// <summary>
        /// The uninitialized override keeps default(OptionsScope).
        /// </summary>
        public override OptionsScope OptionsScope { get; protected set; }

        public override async Task ExecuteWith(RCE rce)
        {
            // Does nothing unless the active state has code.
            if (rce.ActiveState.ActiveCode?.Code is { } code)
                await rce.Codes.Editors.TransformSelectedToCase(code, TextCasing.Snake);
        }

        #endregion
    }

    /// <summary>
    /// Title case variant. It passes TextCasing.Title.
    /// </summary>
    [CommandId("editor.transformSelectedToTitle", Keys.None, true, true)]
    sealed class TransformSelectedToTitleCommand : WithCodeCommand
    {
        public TransformSelectedToTitleCommand()
        {
            Title = LocalizeString("Transform To Title Case", 609);
            Description = LocalizeString("Transform selected text to title case", 610);
        }

        #region Overrides

        /// <summary>
        /// No initializer, so the value is the enum's default.
        /// </summary>
        public override OptionsScope OptionsScope { get; protected set; }

        public override async Task ExecuteWith(RCE rce)
        {
            // Awaits the transform for the active code and returns immediately when there is none.
            if (rce.ActiveState.ActiveCode?.Code is { } code)
                await rce.Codes.Editors.TransformSelectedToCase(code, TextCasing.Title);
        }



        #endregion
    }

    /// <summary>
    /// Uppercase variant. It passes TextCasing.Upper.
    /// </summary>
    [CommandId("editor.transformSelectedToUpper", Keys.None, true, true)]
    sealed class TransformSelectedToUpperCommand : WithCodeCommand
    {
        public TransformSelectedToUpperCommand()
        {
            Title = LocalizeString("Transform To Uppercase", 611);
            Description = LocalizeString("Transform selected text to uppercase", 612);
        }

        #region Overrides

        /// <summary>
        /// Stays at default(OptionsScope) like its siblings.
        /// </summary>
        public override OptionsScope OptionsScope { get; protected set; }

        public override async Task ExecuteWith(RCE rce)
        {
            // A missing active code means the command completes with no change.
            if (rce.ActiveState.ActiveCode?.Code is { } code)
                await rce.Codes.Editors.TransformSelectedToCase(code, TextCasing.Upper);
        }

        #endregion
    }
}
