/*
 * Shows a modal dialog for editing a project's identity fields through a ProjectIdentityBox, with
 * a right-aligned save button and a status tray. Every Edited event from the box revalidates it. A
 * failure shows its message and disables the whole button row until the fields are valid again.
 * Saving copies the box's values into the project with UpdateProject and then submits. Edit
 * returns true unless the dialog was canceled.
 */
using Eto.Drawing;
using Eto.Forms;

using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Projects;
using Rhino.UI;

using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Editor.Controls;

namespace RhinoCodeEditor.Editor.Dialogs
{
    /// <summary>
    /// Dialog interface for editing projects.
    /// </summary>
    internal sealed class ProjectEditDialog : BaseRCEDialog, IStyledControl
    {
        private readonly IProject m_project;
        private readonly ProjectIdentityBox _identityBox;
        private readonly Control _buttonRow;
        private readonly Button _saveButton;
        private readonly DialogStatusTray _statusTray;


        public static bool Edit(RCE rce, IProject project)
        {
            var dialog = new ProjectEditDialog(rce, project);
            dialog.ShowModal();

            return !dialog.Canceled;
        }

        private ProjectEditDialog(RCE rce, IProject project) : base(rce)
        { 
            _saveButton = new Button { Text = Localization.LocalizeString("Save Changes", 479), Width = 100, Style = "dialogs.button" };
            m_rce = rce;
            m_project = project;

            _identityBox = new ProjectIdentityBox(m_rce, m_project);
            _identityBox.Edited += OnFieldEdited;

            // The null item pushes the save button to the right edge.
            _buttonRow = new StackLayout()
            {
                Style = "dialogs.stackContent",
                HorizontalContentAlignment = HorizontalAlignment.Right,
                VerticalContentAlignment = VerticalAlignment.Center,
                Orientation = Orientation.Horizontal,
                Items =
                {
                    null, _saveButton
                }
            };
            _statusTray = new DialogStatusTray(rce, false);

            this.Content = new TableLayout()
            {
                Rows =
                {
                    _identityBox,
                    _buttonRow,
                    _statusTray
                }
            };

            _saveButton.Click += OnSave;

            this.Title = Localization.LocalizeString("Edit Project", 480);
            this.Size = new Size(550, -1);
            this.UpdateStyle(rce);

            // This is invoked once directly, so the button row and the tray match the fields'
            // validity before the user edits anything.
            OnFieldEdited(_identityBox);

            this.DefaultButton = _saveButton;
            this.DefaultButton.Focus();
        }

        public override void UpdateStyle(RCE rce)
        {
            base.UpdateStyle(rce);

            _statusTray.UpdateTheme();
            _identityBox.UpdateStyle(rce);
        }

        private void OnFieldEdited(IValidatedContext field)
        {
            if (field.Result.Success)
            {
                _statusTray.ClearMessage();
                _buttonRow.Enabled = true;
            }
            else
            { 
                _statusTray.ShowMessage(field.Result.Message, ControlTrayMessageKind.Error);
                // Disabling the row keeps Save unreachable while any field is invalid.
                _buttonRow.Enabled = false;
            }
        }

        private void OnSave(object sender, System.EventArgs e)
        {
            // This copies the fields into the project before Submit closes the dialog. No Store
            // call is made here.
            _identityBox.UpdateProject();
            Submit();
        }
    }
}
