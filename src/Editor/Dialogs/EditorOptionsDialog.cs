/*
 * Modal Options dialog for the code editor, with a General tab followed by one tab per editable
 * language. OK makes every options tab write its values, and Restore Defaults resets only the
 * visible tab. When the dialog closes without being canceled, ShowDialog raises the shared options
 * change so that the rest of the editor can pick up the new settings. Styling is pushed down from
 * the dialog to each tab and to the status tray.
 */
using System;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.UI;
using Rhino.Runtime.Code.Languages;
using RhinoCodeEditor.Editor.Controls;
using RhinoCodeEditor.Extensions;

namespace RhinoCodeEditor.Editor.Dialogs
{
    internal sealed class EditorOptionsDialog : BaseOptionsDialog
    {
        private readonly TabControl _tabCtrl;
        private readonly DialogStatusTray _statusTray;

        /// <summary>
        /// The dialog is disposed as soon as this returns. A change notification goes out only when
        /// the user did not cancel.
        /// </summary>
        public static void ShowDialog(RCE rce)
        {
            using var dlg = new EditorOptionsDialog(rce);
            dlg.ShowModal();
            if (!dlg.Canceled)
                RCE.OnSharedOptionsChanged();
        }

        private EditorOptionsDialog(RCE rce)
            : base(rce)
        {
            _tabCtrl = new TabControl();

            Title = Localization.LocalizeString("Options", 494);

            Size = new Size(550, -1);

            // add custom styles used in this dialog
            Styles.Add<Button>("dialogs.pythonButton", ct =>
            {
                ct.Size = new Size(18, 18);
            });

            var buttonPanel = new StackLayout
            {
                Style = DialogStyles.HorizRightStackLayout,
                Padding = new Padding(10,10),
                Items =
                {
                    m_restoreDefaultsbutton,
                    null,
                    m_okbutton,
                    m_cancelbutton
                }
            };

            _statusTray = new(rce, true);

            // add the general tab
            _tabCtrl.Pages.Add(new TabPageGeneral(rce));

            // add language tabs
            foreach (var l in (
                from l in RCE.EditableLanguages.WherePasses(rce.ActiveState.LanguageSpec)
                orderby l.Id.Taxon.Family, l.Id.Version descending
                select l))
            {
                _tabCtrl.Pages.Add(new TabPageLanguage(rce, l));
            }

            Content = new TableLayout
            {
                Rows =
                {
                    new TableRow
                    {
                        // Only the tab row scales with the dialog, so the button row and the
                        // status tray keep their natural height.
                        ScaleHeight = true,
                        Cells = { new Panel
                        {
                            Padding = new Padding(10,10),
                            Content = _tabCtrl
                        }}
                    },
                    buttonPanel,
                    _statusTray
                }
            };

            // Runs after all the tabs are added, so each of them is styled the first time through.
            UpdateStyle(rce);
        }

        public override void UpdateStyle(RCE rce)
        {
            base.UpdateStyle(rce);

            // Only pages derived from BaseTabPageOptions are restyled; any other page is skipped.
            foreach (var page in _tabCtrl.Pages.OfType<BaseTabPageOptions>())
            {
                page.UpdateStyle(rce);
            }

            _statusTray.UpdateTheme();
        }

        /// <summary>
        /// Each options tab writes its own settings, so values edited on tabs the user never
        /// returned to are saved as well.
        /// </summary>
        protected override void UpdateOptions()
        {
            foreach (var page in _tabCtrl.Pages.OfType<BaseTabPageOptions>())
                page.UpdateOptions();
        }

        /// <summary>
        /// Only the selected tab is reset, and nothing happens if it is not an options tab.
        /// </summary>
        protected override void ResetOptions()
        {
            if (_tabCtrl.SelectedPage is BaseTabPageOptions tabPage)
            {
                tabPage.ResetOptions();
            }
        }
    }
}
