/*
 * Console tray that shows one library card's title and description as read-only, unwrapped text
 * under a header naming the library. CanShowCard rejects cards whose description is null, empty or
 * whitespace, but ShowCard itself does no such check.
 */
using Rhino.UI;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Editing;
using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Editor.Commands;
using RhinoCodeEditor.Menus;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Editor.Panels.Consoles
{
    /// <summary>
    /// The help card tray offers a glimpse into <see cref="EditorLibrary"/> cards.
    /// </summary>
    sealed class HelpCardTray : BaseConsoleTray
    {
        static readonly string s_defaultHeader = Localization.LocalizeString("Help", 621);

        readonly PureTextArea _description = new() { ReadOnly = true, Wrap = false };

        public override ConsoleTray TrayType { get; } = ConsoleTray.HelpCard;

        public HelpCardTray(ICommands cmds, CodeEditorLaunchOptions options) : base(s_defaultHeader, options)
        {
            var layout = new TableLayout()
            {
                Padding = new Padding(Theme.LayoutSpacing, Theme.LayoutSpacing),
                Rows = { _description }
            };

            m_container.Content = layout;
        }

        public bool CanShowCard(EditorLibraryCard card)
        {
            // A card with only a title but a blank description is refused.
            return !string.IsNullOrWhiteSpace(card.Description);
        }

        public void ShowCard(EditorLibrary library, EditorLibraryCard card)
        {
            Title = s_defaultHeader + " (" + library.Name + ")";
            // Title and description are joined by a newline, so the card title becomes the first
            // line of the text area.
            _description.Text = card.Title + "\n" + card.Description;
        }

        public override void ClearView()
        {
            // Only the header title is restored; the previous card text stays in the text area.
            Title = s_defaultHeader;
        }
    }
}
