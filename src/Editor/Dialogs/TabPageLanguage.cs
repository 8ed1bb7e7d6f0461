/*
 * Options tab for one language: it is titled with the language's name and forwards styling, saving
 * and resetting to its LanguageOptionsPanel.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Languages;
using RhinoCodeEditor.Editor.Controls;
using RhinoCodeEditor.Extensions;

namespace RhinoCodeEditor.Editor.Dialogs
{
    internal sealed class TabPageLanguage : BaseTabPageOptions
    {
        private readonly LanguageOptionsPanel _opts;

        public TabPageLanguage(RCE rce, ILanguage language)
        {
            _opts = new LanguageOptionsPanel(language);
            Text = language.Id.GetTitle();
            Content = new TableLayout
            {
                Style = DialogStyles.TableContent,
                Rows =
                {
                    _opts,
                }
            };
        }

        /// <summary>
        /// The tab is styled first, then the panel and its selectors.
        /// </summary>
        public override void UpdateStyle(RCE rce)
        {
            base.UpdateStyle(rce);
            _opts.UpdateStyle(rce);
        }

        /// <summary>
        /// Saving comes from the panel, which writes the shared options for this language.
        /// </summary>
        public override void UpdateOptions()
        {
            _opts.UpdateOptions();
        }

        public override void ResetOptions()
        {
            _opts.ResetOptions();
        }
    }
}
