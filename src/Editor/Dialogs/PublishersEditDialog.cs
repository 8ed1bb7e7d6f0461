/*
 * Shows a modal dialog listing publishers beside a PublisherIdentityBox bound to the list's
 * selected publisher. Each Edited event from the box revalidates it. On failure the message is
 * shown and both the list and OK are disabled, so the selection cannot change while the entry is
 * invalid. OK saves the list, stores the editor configurations and submits. Cancel closes through
 * the base Cancel.
 */
using System;

using Eto.Drawing;
using Eto.Forms;

using Rhino;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Projects;
using Rhino.UI;

using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Editor.Controls;

namespace RhinoCodeEditor.Editor.Dialogs
{
    /// <summary>
    /// Dialog interface for editing authors.
    /// </summary>
    internal sealed class PublishersEditDialog : BaseRCEDialog
    {
        /// <summary>
        /// Both getter and setter go through the list, so the dialog keeps no selection of its own.
        /// </summary>
        public PublisherIdentity SelectedPublisher
        {
            get => _publisherList.GetIdentity();
            set => _publisherList.SetFromIdentity(value);
        }


        private readonly PublisherListBox _publisherList;
        private readonly PublisherIdentityBox _identityBox;
        private readonly Control _buttonRow;
        private readonly Button _okButton;
        private readonly Button _cancelbutton;
        private readonly DialogStatusTray _statusTray;

        public PublishersEditDialog(RCE rce) : base(rce)
        {
            _publisherList = new PublisherListBox();
            _identityBox = new PublisherIdentityBox();

            _okButton = new Button { Text = Localization.LocalizeString("OK", 491), Width = 100, Style = "dialogs.button" };
            _cancelbutton = new Button { Style = "dialogs.button", Text = Localization.LocalizeString("Cancel", 687), Width = 80 };

            // This binds the box's Publisher to the list's SelectedPublisher, the value the box
            // then edits.
            _identityBox.Bind(
                pid => pid.Publisher,
                _publisherList, pl => pl.SelectedPublisher
            );
            _identityBox.Edited += OnFieldEdited;

            _buttonRow = new StackLayout()
            {
                Style = "dialogs.stackContent",
                HorizontalContentAlignment = HorizontalAlignment.Right,
                VerticalContentAlignment = VerticalAlignment.Center,
                Orientation = Orientation.Horizontal,
                Items =
                {
                    null, _okButton, _cancelbutton
                }
            };
            _statusTray = new DialogStatusTray(rce, false);

            this.Content = new TableLayout()
            {
                Rows = {
                    new TableLayout() {
                        Padding = new Padding(10, 10),
                        Spacing = new Size(15, 5),
                        Rows =
                        {
                            new TableRow()
                            {
                                // This row takes all extra height. ScaleWidth on the second cell
                                // gives extra width to the identity box rather than to the list.
                                ScaleHeight = true,
                                Cells =
                                {
                                    _publisherList,
                                    new TableCell()
                                    {
                                        ScaleWidth = true,
                                        Control = new TableLayout()
                                        {
                                            Style = "dialogs.tableLayout",
                                            Rows =
                                            {
                                                _identityBox
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    },
                    _buttonRow,
                    _statusTray
                }
            };

            _okButton.Click += OnSave;
            _cancelbutton.Click += (s, e) => Cancel();

            this.Title = Localization.LocalizeString("Edit Authors", 492);
            this.Size = new Size(650, -1);
            this.UpdateStyle(rce);

            // This is called once directly, so OK, the list and the tray start in a state that
            // matches the initial identity.
            OnFieldEdited(_identityBox);

            this.DefaultButton = _okButton;
            this.DefaultButton.Focus();
        }

        public override void UpdateStyle(RCE rce)
        {
            base.UpdateStyle(rce);

            _publisherList.UpdateStyle(rce);
            _identityBox.UpdateStyle(rce);
            _statusTray.UpdateTheme();
        }

        private void OnFieldEdited(IValidatedContext field)
        {
            if (field.Result.Success)
            {
                _statusTray.ClearMessage();
                _publisherList.Enabled = true;
                _okButton.Enabled = true;
            }
            else
            {
                _statusTray.ShowMessage(field.Result.Message, ControlTrayMessageKind.Error);
                // Locking the list keeps the user on the invalid entry until it is fixed or the
                // dialog is canceled.
                _publisherList.Enabled = false;
                _okButton.Enabled = false;
            }
        }

        private void OnSave(object sender, System.EventArgs e)
        {
            // The list is saved before StoreConfigs, and only then does Submit close the dialog.
            // The cancel button reaches none of these calls.
            _publisherList.Save();
            RCE.StoreConfigs();
            Submit();
        }
    }
}
