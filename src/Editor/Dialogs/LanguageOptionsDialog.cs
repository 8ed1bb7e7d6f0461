/*
 * Shows a modal options dialog for one language. A LanguageOptionsPanel sits above the base
 * dialog's restore-defaults, OK and cancel buttons. The base class's style, update and reset hooks
 * pass straight through to that panel. ShowDialog creates and disposes the dialog, and raises
 * RCE's shared options-changed notification unless the user canceled.
 */
using Eto.Drawing;
using Eto.Forms;

using Rhino.Runtime.Code.Languages;
using Rhino.UI;

using RhinoCodeEditor.Extensions;

namespace RhinoCodeEditor.Editor.Dialogs
{
    /// <summary>
    /// Language options editor dialog
    /// </summary>
    internal sealed class LanguageOptionsDialog : BaseOptionsDialog
    {
        private readonly LanguageOptionsPanel _langOpts;


        /// <summary>
        /// Launch options dialog
        /// </summary>
        /// <param name="rce">The editor</param>
        public static void ShowDialog(RCE rce, ILanguage language)
        {
            using (var dialog = new LanguageOptionsDialog(rce, language))
            {
                dialog.ShowModal();

                // This runs only after ShowModal returns, so listeners hear about an accepted
                // change once, and not at all on cancel.
                if (!dialog.Canceled) RCE.OnSharedOptionsChanged();
            }
        }


        public LanguageOptionsDialog(RCE rce, ILanguage language) : base(rce)
        {
            this.Title = string.Format(Localization.LocalizeString("{0} Options", 502), language.Id.GetDetailedTitle());
            // The -1 height lets Eto size the height automatically and fixes only the 550 width.
            this.Size = new Size(550, -1);

            _langOpts = new LanguageOptionsPanel(language);

            // The null row between the panel and the buttons absorbs spare height. The null item
            // in the stack separates restore defaults from OK and Cancel.
            this.Content = new TableLayout()
            {
                Style = "dialogs.tableContent",
                Rows =
                {
                    _langOpts,
                    null,
                    new StackLayout()
                    {
                        Style = "dialogs.horizRightStackLayout",
                        Items =
                        {
                            m_restoreDefaultsbutton,
                            null,
                            m_okbutton,
                            m_cancelbutton
                        }
                    }
                }
            };

            this.UpdateStyle(rce);
        }


        public override void UpdateStyle(RCE rce)
        {
            base.UpdateStyle(rce);

            _langOpts.UpdateStyle(rce);
        }

        protected override void UpdateOptions()
        {
            _langOpts.UpdateOptions();
        }

        protected override void ResetOptions()
        {
            _langOpts.ResetOptions();
        }
    }
}
