/*
 * Shows a resizable modal dialog for saving, building and publishing a project. Three validated
 * contexts feed OnFieldsEdited: the identity box and the build and publish target selectors.
 * OnFieldsEdited enables the button row only when every result succeeds and both selectors are
 * initialized. Build and publish copy the fields into the project on the UI thread, then store,
 * build and, for publish, publish on a worker thread. The dialog is the IProgress sink and
 * marshals reports back to the UI. While a task runs, the controls are disabled and closing is
 * refused.
 */
using System.Threading.Tasks;
using System;
using System.Linq;

using Eto.Drawing;
using Eto.Forms;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;

using Rhino.UI;

using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Editor.Controls;
using RhinoCodeEditor.Themes;
using System.ComponentModel;

namespace RhinoCodeEditor.Editor.Dialogs
{
    /// <summary>
    /// Dialog interface for publishing projects.
    /// </summary>
    internal sealed class ProjectPublishDialog : BaseRCEDialog, IProgress<ProgressReport>
    {
        private readonly IProject _project;
        private readonly ProjectIdentityBox _identityBox;
        private readonly ProjectBuildInfoBox _buildInfoBox;
        private readonly Control _buttonRow;
        private readonly Button _saveButton;
        private readonly Button _buildButton;
        private readonly Button _publishButton;
        private readonly DialogStatusTray _statusTray;
        /// <summary>
        /// This holds the three contexts whose results OnFieldsEdited checks, in the order they
        /// were added.
        /// </summary>
        private readonly System.Collections.Generic.ICollection<IValidatedContext> _validatedFields;
        /// <summary>
        /// This is true for the duration of a build or publish, and OnClosing reads it to keep the
        /// dialog open until the task ends.
        /// </summary>
        private bool _taskInProgress;


        #region construction

        public static bool Publish(RCE rce, IProject project)
        {
            var dialog = new ProjectPublishDialog(rce, project);
            dialog.ShowModal();

            return !dialog.Canceled;
        }

        private ProjectPublishDialog(RCE rce, IProject project) : base(rce)
        {
            _saveButton = new Button { Text = Localization.LocalizeString("Save Changes", 482), Width = 100, Style = "dialogs.button" };
            _buildButton = new Button { Text = Localization.LocalizeString("Build Package", 483), Width = 100, Style = "dialogs.button" };
            _publishButton = new Button { Text = Localization.LocalizeString("Build and Publish Package", 484), Width = 200, Style = "dialogs.button" };
            _validatedFields = new System.Collections.Generic.List<IValidatedContext>();

            _project = project;

            // These label styles are registered on this dialog only and give a fixed left column
            // 75 wide. The Top variant aligns to the top instead of the center.
            this.Styles.Add<Label>("publishDialog.leftLabel", ct => {
                ct.TextAlignment = TextAlignment.Left;
                ct.VerticalAlignment = VerticalAlignment.Center;
                ct.Width = 75;
            });
            this.Styles.Add<Label>("publishDialog.leftLabelTop", ct => {
                ct.TextAlignment = TextAlignment.Left;
                ct.VerticalAlignment = VerticalAlignment.Top;
                ct.Width = 75;
            });

            _identityBox = new ProjectIdentityBox(m_rce, _project);
            _validatedFields.Add(_identityBox);

            _buildInfoBox = new ProjectBuildInfoBox(m_rce, _project);
            _validatedFields.Add(_buildInfoBox.BuildTargets);
            _validatedFields.Add(_buildInfoBox.PublishTargets);

            _statusTray = new DialogStatusTray(rce, true);
            // The row starts disabled, and the OnFieldsEdited call at the end of construction
            // decides whether to enable it.
            _buttonRow = new StackLayout()
            {
                Style = "dialogs.stackContent",
                HorizontalContentAlignment = HorizontalAlignment.Right,
                VerticalContentAlignment = VerticalAlignment.Center,
                Orientation = Orientation.Horizontal,
                Enabled = false,
                Items =
                {
                    _saveButton, null,
                    _buildButton, _publishButton
                }
            };

            // Only the identity row scales, so extra height from resizing goes to it.
            this.Content = new TableLayout()
            {
                Rows =
                {
                    new TableRow { Cells = { _identityBox }, ScaleHeight = true },
                    _buildInfoBox, 
                    _buttonRow,
                    _statusTray
                }
            };

            _saveButton.Click += OnSave;
            _buildButton.Click += OnBuildClick;
            _publishButton.Click += OnPublishClick;

            // Each lambda ignores its context argument, because OnFieldsEdited rechecks all three
            // fields rather than only the one that changed.
            _identityBox.Edited += c => OnFieldsEdited();
            _buildInfoBox.BuildTargets.Edited += c => OnFieldsEdited();
            _buildInfoBox.PublishTargets.Edited += c => OnFieldsEdited();

            this.Size = new Size(650, 550);
            this.MinimumSize = new Size(550, 550);
            this.Resizable = true;
            this.UpdateStyle(rce);

            OnFieldsEdited();

            this.DefaultButton = _buildButton;
            this.DefaultButton.Focus();

            this.Title = Localization.LocalizeString("Publish Project", 521);

            // Check internet access.
            BaseRCEDialog.EnsureInternetAccess(_statusTray);
        }

        #endregion


        public override void UpdateStyle(RCE rce)
        {
            base.UpdateStyle(rce);

            _statusTray.UpdateTheme();
            _identityBox.UpdateStyle(rce);
        }


        /// <summary>
        /// Build and Publish call this from the worker thread, so the tray update is marshalled to
        /// the UI thread with Invoke. A value of 0.5 shows as information at 0.5. A value of 1.0 or
        /// 1.2 shows as a full bar at 1.0, marked Ok.
        /// </summary>
        public void Report(ProgressReport value)
        {
            Application.Instance.Invoke(() =>
            {
                if (value.Value < 1.0f)
                    _statusTray.ShowProgress(value.Value, value.Message, ControlTrayMessageKind.Information);
                else
                    _statusTray.ShowProgress(1.0f, value.Message, ControlTrayMessageKind.Ok);
            });
        }


        protected override void OnClosing(CancelEventArgs e)
        {
            // Refusing the close keeps the dialog alive while the worker may still call Report on
            // it.
            if (_taskInProgress)
            {
                e.Cancel = true;
                return;
            }
            
            base.OnClosing(e);
        }

        private void OnFieldsEdited()
        {
            // OfType<Result> skips null results. The first failing result disables the row, shows
            // its message if it has one, and stops the loop, so later fields are not checked. An
            // empty message leaves the tray unchanged.
            foreach (var result in _validatedFields.Select(f => f.Result).OfType<Result>())
            {
                if (!result.Success)
                {
                    _buttonRow.Enabled = false;
                    
                    if (!string.IsNullOrEmpty(result.Message))
                        _statusTray.ShowMessage(result.Message, ControlTrayMessageKind.Error);

                    return;
                }
            }

            // Even with every field valid, the row stays disabled until both target selectors are
            // initialized. The tray is cleared in either case.
            var targetsSelected = 
                _buildInfoBox.BuildTargets.Initialized &&
                _buildInfoBox.PublishTargets.Initialized;

            _buttonRow.Enabled = targetsSelected;
            _statusTray.ClearMessage();
        }
        private void OnSave(object sender, System.EventArgs e)
        {
            // Store runs on the UI thread here, unlike in build and publish. A read-only storage
            // error shows its own message, and any other error shows a generic one. In both cases
            // Submit is skipped and the dialog stays open.
            try
            {
                UpdateProject();
                _project.Store();
                Submit();
            }
            catch (ProjectReadOnlyStorageException ex)
            {
                RhinoCode.Logger.Error($"Error updating project | {ex}");
                _statusTray.ShowMessage(ex.Message, ControlTrayMessageKind.Error);
            }
            catch (Exception ex)
            {
                RhinoCode.Logger.Error($"Error updating project | {ex}");
                _statusTray.ShowMessage(Localization.LocalizeString("Error updating project", 487), ControlTrayMessageKind.Error);
            }
        }

        private async void OnBuildClick(object sender, EventArgs e)
        {
            try
            {
                // The flag is set before anything can throw, so the finally block always resets
                // it.
                _taskInProgress = true;
                UpdateProject();
                ToggleControls(false);

                // The target is read from the selector on the UI thread, so the worker lambda uses
                // a captured value instead of touching the control.
                var buildTarget = _buildInfoBox.BuildTargets.SelectedTarget;

                // Store then Build run in order on a thread-pool thread, with this dialog passed
                // as the progress sink.
                await Task.Run(() => {
                    _project.Store();
                    _project.Build(m_rce.LaunchOptions.EditorHost, buildTarget, this);
                });
            }
            catch (ProjectReadOnlyStorageException ex)
            {
                RhinoCode.Logger.Error($"Error building project | {ex}");
                _statusTray.ShowMessage(ex.Message, ControlTrayMessageKind.Error);
            }
            catch (Exception ex)
            {
                RhinoCode.Logger.Error($"Error building project | {ex}");

                // Unexpected errors also clear the progress bar, so a partial bar does not remain
                // beside the error message.
                _statusTray.ClearProgress();
                _statusTray.ShowMessage(ex.Message, ControlTrayMessageKind.Error);
            }
            finally
            {
                _taskInProgress = false;
                // This re-enables the boxes and the button row whether the build succeeded or
                // failed.
                ToggleControls(true);
            }
        }
        private async void OnPublishClick(object sender, EventArgs e)
        {
            try
            {
                _taskInProgress = true;
                UpdateProject();
                ToggleControls(false);

                var buildTarget = _buildInfoBox.BuildTargets.SelectedTarget;
                var publishTarget = _buildInfoBox.PublishTargets.SelectedTarget;

                // Store, Build and Publish run in this order, so a build that throws stops the
                // task before anything is published.
                await Task.Run(() => {
                    _project.Store();
                    _project.Build(m_rce.LaunchOptions.EditorHost, buildTarget, this);
                    _project.Publish(m_rce.LaunchOptions.EditorHost, publishTarget, this);
                });
            }
            catch (ProjectReadOnlyStorageException ex)
            {
                RhinoCode.Logger.Error($"Error building project | {ex}");
                _statusTray.ShowMessage(ex.Message, ControlTrayMessageKind.Error);
            }
            catch (ProjectBuildException ex)
            {
                // Build and publish exceptions show their own message, and unlike the generic case
                // they leave the progress bar as last reported.
                RhinoCode.Logger.Error($"Error building project | {ex}");
                _statusTray.ShowMessage(ex.Message, ControlTrayMessageKind.Error);
            }
            catch (ProjectPublishException ex)
            {
                RhinoCode.Logger.Error($"Error publishing project | {ex}");
                _statusTray.ShowMessage(ex.Message, ControlTrayMessageKind.Error);
            }
            catch (Exception ex)
            {
                RhinoCode.Logger.Error($"Error building project | {ex}");

                _statusTray.ClearProgress();

                // Unexpected publish errors go to the editor's notification instead of the tray.
                m_rce.NotifyError(Localization.LocalizeString("Error publishing project", 488));
            }
            finally
            {
                _taskInProgress = false;
                ToggleControls(true);
            }
        }

        private void OnSelectPath(object sender, System.EventArgs e)
        {
            var local = RhinoCode.StorageSites.LocalSite<Form>();

            if (local != null)
            {
                using (var context = local.Open<Dialog>(this, ThemeRegistry.StorageSiteTheme))
                    context.GetPath(Localization.LocalizeString("Select Build Path", 489));
            }
        }


        /// <summary>
        /// This copies both boxes' values into the project and runs before every save, build or
        /// publish.
        /// </summary>
        private void UpdateProject()
        {
            _identityBox.UpdateProject();
            _buildInfoBox.UpdateProject();
        }
        /// <summary>
        /// This disables or enables both boxes and the whole button row together.
        /// </summary>
        private void ToggleControls(bool state)
        {
            _identityBox.Enabled = state;
            _buildInfoBox.Enabled = state;
            _buttonRow.Enabled = state;
        }
    }
}
