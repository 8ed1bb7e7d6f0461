/*
 * Two folding commands for the active script: one unfolds every folded block at all nesting
 * levels, and the other unfolds only marked regions. Both await the editors' unfold call for the
 * active code, do nothing without it, and leave OptionsScope at the enum's default value.
 */
using Eto.Forms;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Commands;
using System.Threading.Tasks;
using static Rhino.UI.Localization;

namespace RhinoCodeEditor.Editor.Commands
{
    /// <summary>
    /// This one reverses folding at every level, not just marked regions.
    /// </summary>
    [CommandId("editor.unfoldAllLevels", Keys.None, true, true)]
    sealed class UnfoldAllLevelsCommand : WithCodeCommand
    {
        public UnfoldAllLevelsCommand()
        {
            Title = LocalizeString("Unfold All", 663);
            Description = LocalizeString("Unfold all folded blocks (All levels)", 664);
        }

        #region Overrides

        /// <summary>
        /// No initializer, so OptionsScope is default(OptionsScope).
        /// </summary>
        public override OptionsScope OptionsScope { get; protected set; }

        public override async Task ExecuteWith(RCE rce)
        {
            // Without active code the method returns a finished task and changes nothing.
            if (rce.ActiveState.ActiveCode?.Code is { } code)
                await rce.Codes.Editors.UnfoldAll(code);
        }

        #endregion
    }

    /// <summary>
    /// This one affects marked regions only, leaving other folded blocks as they are.
    /// </summary>
    [CommandId("editor.unfoldAllMarkedRegions", Keys.None, true, true)]
    sealed class UnfoldAllMarkedRegionsCommand : WithCodeCommand
    {
        public UnfoldAllMarkedRegionsCommand()
        {
            Title = LocalizeString("Unfold All Regions", 613);
            Description = LocalizeString("Unfold all marked regions in the active script", 614);
        }

        #region Overrides

        /// <summary>
        /// Kept at the enum's default value, as in the sibling command.
        /// </summary>
        public override OptionsScope OptionsScope { get; protected set; }

        public override async Task ExecuteWith(RCE rce)
        {
            // Awaits UnfoldRegions for the active code, and does nothing when no code is active.
            if (rce.ActiveState.ActiveCode?.Code is { } code)
                await rce.Codes.Editors.UnfoldRegions(code);
        }

        #endregion
    }
}
