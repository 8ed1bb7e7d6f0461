/*
 * Shows a modal dialog that edits one project code item through a template edit context. The
 * context's own widget sits above an OK button and a status tray. Edit opens the context with the
 * active editor theme, shows the dialog, and returns whether it was accepted. Each Edited event
 * from the context revalidates the dialog: a failed result shows its message as an error and
 * disables OK. Edits are applied only when OK is clicked.
 */
using System.ComponentModel;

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
    /// Dialog interface for editing code.
    /// </summary>
    internal sealed class ProjectEditCodeDialog : BaseRCEDialog
    {
        private readonly ITemplateEditContext _context;
        private readonly Button _okButton;
        private readonly DialogStatusTray _statusTray;


        #region construction

        public static bool Edit(RCE rce, IProject project, ProjectCode item)
        { 
            // The using block disposes the edit context once the modal dialog closes, whether it
            // was accepted or canceled.
            using(var context = item.Edit<Control>(project, rce.ActiveOptions.GetEditorTheme()))
            {
                var dialog = new ProjectEditCodeDialog(rce, context);
                dialog.ShowModal();

                if (dialog.Canceled) return false;
                return true;
            }
        }

        private ProjectEditCodeDialog(RCE rce, ITemplateEditContext ctx) : base(rce)
        {
            _okButton = new Button { Text = Localization.LocalizeString("OK", 477), Style = "dialogs.button" };
            _context = ctx;
            _statusTray = new DialogStatusTray(rce, false);

            if (string.IsNullOrEmpty(_context.Title))
                this.Title = string.Format(Localization.LocalizeString("Edit {0}", 478), ctx.Template.Title);
            else
                this.Title = _context.Title;

            this.MinimumSize = new Size(350, 0);

            this.Content = new TableLayout()
            {
                Rows =
                {
                    new TableLayout()
                    {
                        Style = "dialogs.tableContent",
                        Rows =
                        {
                            new TableRow()
                            {
                                // Only this row scales, so extra height from resizing goes to the
                                // template widget.
                                ScaleHeight = true,
                                Cells = { _context.GetWidget<Control>() }
                            },
                            new Panel() { Height = 5 },
                            _okButton
                        }
                    },
                    _statusTray
                }
            };

            _okButton.Click += OnOkClicked;
            _context.Edited += OnContextEdited;

            this.UpdateStyle(rce);

            // This is called once by hand, so the OK button and the tray reflect the context's
            // initial validation before any edit.
            OnContextEdited(_context);

            this.DefaultButton = _okButton;
        }

        #endregion

        public override void UpdateStyle(RCE rce)
        {
            _statusTray.UpdateTheme();
        }


        private void OnContextEdited(IValidatedContext context)
        {
            if (context.Result.Success)
            {
                _statusTray.ClearMessage();
                _okButton.Enabled = true;
            }
            else
            {
                _statusTray.ShowMessage(context.Result.Message, ControlTrayMessageKind.Error);
                _okButton.Enabled = false;
            }
        }

        private void OnOkClicked(object sender, System.EventArgs e)
        {
            // ApplyEdits runs before Submit closes the dialog. A canceled dialog never reaches
            // this call.
            _context.ApplyEdits();
            Submit();
        }
    }
}
