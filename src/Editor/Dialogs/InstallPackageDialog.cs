/*
 * Dialog that takes one or more package specs for a code's language and, depending on the source
 * chosen in the spec box, installs them or records them as assembly references. Installs run on a
 * background task into the code's own environment, or into the shared user NuGet environment when
 * the NuGet source override is chosen, with progress and errors shown in the status tray. The
 * specs are optionally written into the script text. The dialog submits after a successful install
 * or after recording assembly references. While an install runs, the dialog is disabled and
 * refuses to close, and switching to and from the assembly source saves and restores the button
 * text and checkbox state.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Eto.Drawing;
using Eto.Forms;
using Microsoft.CodeAnalysis;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Registry;
using Rhino.Runtime.Code.Text;
using Rhino.UI;
using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Editor.Controls;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Editor.Dialogs
{
    internal sealed class InstallPackageDialog : BaseRCEDialog
    {
        /// <summary>
        /// Code whose language picks the examples and whose environment and text receive the
        /// packages.
        /// </summary>
        readonly Code _code;

        readonly Label _packageSpecsExampleLabel;
        readonly Label _packageSpecsExamples;

        readonly PackageSpecBox _packageSpecs;
        readonly CheckBox _addRefToScript;
        readonly TipDot _tipDot;

        readonly Button _installButton;
        readonly DialogStatusTray _statusTray;

        /// <summary>
        /// Button text and checkbox state from before the assembly source was chosen; they hold a
        /// value only while that source is active and are cleared once restored.
        /// </summary>
        Optional<string> _prevInstallTitle;
        Optional<bool> _prevAddRefState;

        /// <summary>
        /// True only while InstallPackages is running; OnClosing reads it.
        /// </summary>
        bool _taskInProgress;

        public InstallPackageDialog(RCE rce, Code code)
            : base(rce)
        {
            _packageSpecsExampleLabel = new Label
            {
                Style = "dialogs.leftTopLabel",
                TextColor = SystemColors.DisabledText,
                Text = Localization.LocalizeString("Example(s):", 533),
                Visible = false,
                Width = 100
            };

            // Hidden until UpdateExamples finds examples for the current source or language.
            _packageSpecsExamples = new Label
            {
                Style = "dialogs.leftTopLabel",
                TextColor = SystemColors.DisabledText,
                Visible = false,
                Height = 64
            };

            _addRefToScript = new CheckBox
            {
                Text = Localization.LocalizeString("Add Package Reference to Script", 543),
                Checked = true
            };

            _tipDot = new TipDot(
                Localization.LocalizeString("Scripts carry information about their required packages and can automatically install if packages are missing", 544)
            );

            _installButton = new Button
            {
                Style = "dialogs.button",
                Text = Localization.LocalizeString("Install", 545),
                Width = 200
            };

            _code = code;
            _packageSpecs = new PackageSpecBox(code.Language);
            _statusTray = new DialogStatusTray(rce, true);

            Size = new Size(500, -1); //auto height

            var buttonLayout = new StackLayout
            {
                HorizontalContentAlignment = HorizontalAlignment.Right,
                VerticalContentAlignment = VerticalAlignment.Center,
                Orientation = Orientation.Horizontal,
                Padding = new Padding(0, Theme.LayoutPadding, 0, 0),
                Items =
                {
                    null,
                    _installButton
                }
            };

            var optionsGroup = new GroupBox
            {
                Text = Localization.LocalizeString("Options", 546),
                Content = new TableLayout
                {
                    Style = "dialogs.tableContent",
                    Rows =
                    {
                        new StackLayout
                        {
                            Style = "dialogs.horizStackLayout",
                            Items = { _addRefToScript, _tipDot }
                        }
                    }
                }
            };

            var layout = new TableLayout
            {
                Style = "dialogs.tableContent",
                Rows =
                {
                    _packageSpecs,
                    new StackLayout
                    {
                        VerticalContentAlignment = VerticalAlignment.Top,
                        HorizontalContentAlignment = HorizontalAlignment.Left,
                        Orientation = Orientation.Horizontal,
                        AlignLabels = true,
                        Items = { _packageSpecsExampleLabel, _packageSpecsExamples }
                    },
                    optionsGroup,
                    buttonLayout
                }
            };

            Content = new TableLayout
            {
                Rows =
                {
                    layout,
                    _statusTray
                }
            };

            // Themes the custom child controls before the examples are filled in and events are
            // hooked up.
            UpdateStyle(rce);

            UpdateExamples();

            DefaultButton = _installButton;

            Title = Localization.LocalizeString("Install Package", 547);

            EnsureInternetAccess(_statusTray);

            // events
            _installButton.Click += OnInstallPackageClick;
            _packageSpecs.Edited += OnFieldsEdited;
            // Pressing escape inside the spec box closes the dialog through Cancel.
            _packageSpecs.Escaped += (s, e) => Cancel();
            _packageSpecs.PackageSourceChanged += OnPackageSourceChanged;

            _packageSpecs.Focus();
        }

        public override void UpdateStyle(RCE rce)
        {
            base.UpdateStyle(rce);
            _packageSpecs.UpdateTheme();
            _statusTray.UpdateTheme();
            _tipDot.UpdateTheme();
        }

        /// <summary>
        /// Refuses to close while an install task is running, so the dialog stays open until the
        /// task has finished and reset the flag.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (_taskInProgress)
                e.Cancel = true;
            else
                base.OnClosing(e);
        }

        /// <summary>
        /// Declared async void because it is an event handler. The specs are read into an array
        /// once, so the same set is checked, loaded or installed. An empty set only shows an error
        /// in the tray.
        /// </summary>
        async void OnInstallPackageClick(object sender, EventArgs e)
        {
            var pkgSpecs = _packageSpecs.QueryPackageSpecs().ToArray();

            if (!pkgSpecs.Any())
            {
                _statusTray.ShowMessage(Localization.LocalizeString("No packages are specified", 548), _statusTray.ErrorMessageColor);
                return;
            }

            if (_packageSpecs.IsAssemblySource)
                LoadAssemblies(pkgSpecs);
            else
                await InstallPackages(pkgSpecs);
        }

        /// <summary>
        /// Assembly references need no install: the specs are written into the script text when the
        /// box is checked, with a null state counting as checked, and the dialog submits either
        /// way.
        /// </summary>
        void LoadAssemblies(PackageSpec[] pkgSpecs)
        {
            if (_addRefToScript.Checked ?? true)
                _code.Text.SetPackageSpecs(pkgSpecs);

            Submit();
        }

        /// <summary>
        /// Disables the dialog and marks the task as running, then adds the packages on a worker
        /// thread. Both install paths and the script text update share one try, so a failure in any
        /// of them is logged, shown in the tray and leaves success false. The dialog is re-enabled
        /// in both cases and submits only on success.
        /// </summary>
        async Task InstallPackages(PackageSpec[] pkgSpecs)
        {
            _taskInProgress = true;
            Enabled = false;

            // we need to do these checks outside of the call stack
            // because _packageSpecs is a child of this dialog, and when
            // we exit super()._InstallationConfirmed, _packageSpecs is disposed
            var success = false;
            var isNugetOverride = _packageSpecs.IsNuGetSourceOverride;
            var addRef = _addRefToScript.Checked ?? true;

            // Created here on the UI thread, before the worker starts, and then used from the
            // worker.
            var reporter = _statusTray.CreateProgressReporter(true);

            await Task.Run(() =>
            {
                try
                {
                    if (isNugetOverride)
                        NuGetEnvirons.User.Shared.AddPackages(pkgSpecs, reporter);
                    else
                        _code.Environ.AddPackages(pkgSpecs, reporter);

                    if (addRef)
                        _code.Text.SetPackageSpecs(pkgSpecs);

                    reporter.Report(ProgressReport.Complete);

                    success = true;
                }
                catch (Exception err)
                {
                    RhinoCode.Logger.Error($"Error installing package | {err}");

                    // The catch runs on the worker thread, so the tray and focus changes are
                    // marshalled to the UI thread.
                    Application.Instance.Invoke(() =>
                    {
                        _statusTray.ClearProgress();
                        _statusTray.ShowMessage(err.Message, _statusTray.ErrorMessageColor);
                        _packageSpecs.Focus();
                    });
                }
            });

            // Reached once the task finishes whether it succeeded or not, since the catch handles
            // the error inside the task.
            _taskInProgress = false;
            Enabled = true;

            if (success)
                Submit();
        }

        /// <summary>
        /// Validation feedback from the spec box: success clears any tray message, a failure with a
        /// message shows it as an error, and a failure with an empty message leaves the tray as it
        /// was.
        /// </summary>
        void OnFieldsEdited(IValidatedContext context)
        {
            var result = context.Result;

            if (result.Success)
                _statusTray.ClearMessage();
            else if (!string.IsNullOrEmpty(result.Message))
                _statusTray.ShowMessage(result.Message, ControlTrayMessageKind.Error);
        }

        /// <summary>
        /// Refreshes the examples first. For the assembly source it saves the button text and
        /// checkbox state, relabels the button and forces the reference checkbox on and read-only.
        /// For any other source it puts back whatever was saved and unlocks the checkbox.
        /// </summary>
        void OnPackageSourceChanged(object sender, EventArgs e)
        {
            UpdateExamples();

            if (_packageSpecs.IsAssemblySource)
            {
                _prevInstallTitle = _installButton.Text;
                _installButton.Text = Localization.LocalizeString("Add Reference", 579);

                _prevAddRefState = _addRefToScript.Checked ?? true;
                _addRefToScript.Checked = true;
                _addRefToScript.Enabled = false;
            }
            else
            {
                if (_prevInstallTitle.HasValue)
                {
                    _installButton.Text = _prevInstallTitle.Value;
                    _prevInstallTitle = default;
                }

                if (_prevAddRefState.HasValue)
                {
                    _addRefToScript.Checked = _prevAddRefState.Value;
                    _prevAddRefState = default;
                }

                _addRefToScript.Enabled = true;
            }
        }

        /// <summary>
        /// The order matters: an explicit NuGet override or assembly source wins over the language,
        /// C# falls back to NuGet examples, Python gets version-specific ones, and other languages
        /// hide the example area.
        /// </summary>
        void UpdateExamples()
        {
            var language = _code.Language;

            if (_packageSpecs.IsNuGetSourceOverride)
                ShowNuGetExamples();

            else if (_packageSpecs.IsAssemblySource)
                ShowAssemblyExamples();

            else if (LanguageSpec.CSharp.Matches(language.Id))
                ShowNuGetExamples();

            else if (LanguageSpec.Python.Matches(language.Id))
                ShowPythonExamples(language.Id);

            else
                ClearExamples();
        }

        void ShowNuGetExamples()
        {
            _packageSpecsExamples.Text =
                "Rhino.Scripting, 0.7.0\n" +
                "Rhino.Scripting>=0.7.0\n" +
                "#r \"nuget: Rhino.Scripting, 0.7.0\"";

            _packageSpecsExamples.Visible = true;
            _packageSpecsExampleLabel.Visible = true;
        }

        /// <summary>
        /// Shows one bare assembly name plus relative and absolute paths written with the current
        /// operating system's separators.
        /// </summary>
        void ShowAssemblyExamples()
        {
            _packageSpecsExamples.Text = "System.Text.Json.dll\n";

            if (RhinoCode.TargetOS == TargetOS.Windows)
            {
                _packageSpecsExamples.Text += "relative\\path\\to\\Library.dll\n";
                _packageSpecsExamples.Text += "C:\\path\\to\\Library.dll";
            }
            else
            {
                _packageSpecsExamples.Text += "relative/path/to/Library.dll\n";
                _packageSpecsExamples.Text += "/path/to/Library.dll";
            }

            _packageSpecsExamples.Visible = true;
            _packageSpecsExampleLabel.Visible = true;
        }

        /// <summary>
        /// Python 3 shows package names with optional version bounds; any other major version shows
        /// a wheel file path for the current operating system.
        /// </summary>
        void ShowPythonExamples(LanguageSpec languageSpec)
        {
            if (languageSpec.Version.Major == 3)
            {
                _packageSpecsExamples.Text =
                    "numpy\n" +
                    "numpy, scipy\n" +
                    "numpy>=1.24, scipy";
                _packageSpecsExamples.Visible = true;
                _packageSpecsExampleLabel.Visible = true;
            }
            else
            {
                _packageSpecsExamples.Text = RhinoCode.TargetOS == TargetOS.Windows
                    ? "C:\\path\\to\\package.whl\n"
                    : "/path/to/package.whl";
                _packageSpecsExamples.Visible = true;
                _packageSpecsExampleLabel.Visible = true;
            }
        }

        /// <summary>
        /// Hides both the heading and the example text along with emptying it.
        /// </summary>
        void ClearExamples()
        {
            _packageSpecsExamples.Text = string.Empty;
            _packageSpecsExamples.Visible = false;
            _packageSpecsExampleLabel.Visible = false;
        }
    }
}
