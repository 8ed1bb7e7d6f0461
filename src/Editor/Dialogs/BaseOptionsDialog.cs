/*
 * Base for options dialogs: it builds the OK, Cancel and Restore Defaults buttons and wires them
 * to the subclass's UpdateOptions and ResetOptions. Subclasses still have to place the buttons in
 * their own layout.
 */
using Eto.Forms;
using Rhino.UI;

namespace RhinoCodeEditor.Editor.Dialogs
{
    internal abstract class BaseOptionsDialog : BaseRCEDialog
    {
        protected readonly Button m_okbutton;
        protected readonly Button m_cancelbutton;
        protected readonly Button m_restoreDefaultsbutton;

        protected BaseOptionsDialog(RCE rce)
            : base(rce)
        {
            m_okbutton = new Button
            {
                Text = Localization.LocalizeString("OK", 145),
                Style = DialogStyles.Button,
                Width = 100,
            };

            m_cancelbutton = new Button
            {
                Text = Localization.LocalizeString("Cancel", 376),
                Style = DialogStyles.Button,
                Width = 80,
            };

            m_restoreDefaultsbutton = new Button
            {
                Text = Localization.LocalizeString("Restore Defaults", 391),
                Style = DialogStyles.Button,
                Width = 150,
            };

            // UpdateOptions runs before Submit, so the edited values are already stored when a
            // caller reacts to a non-canceled result.
            m_okbutton.Click += (s, e) =>
            {
                UpdateOptions();
                Submit();
            };

            m_cancelbutton.Click += (s, e) => Cancel();
            // Restore Defaults only calls ResetOptions and leaves the dialog open, so nothing is
            // saved until OK is pressed.
            m_restoreDefaultsbutton.Click += (s, e) => ResetOptions();
            DefaultButton = m_okbutton;
        }

        protected abstract void UpdateOptions();
        protected abstract void ResetOptions();
    }
}
