using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;

using System;

namespace RhinoCodeEditor.Editor.Controls;

/// <summary>
/// A table with all the properties of a Rhino project identity, fully validated.
/// </summary>
sealed class ProjectIdentityBox
    : ProjectContainer,
    IValidatedContext
{
    private readonly TextBox _id;
    private readonly ProjectIconBox _icons;
    private readonly ProjectNameBox _name;
    private readonly ProjectDescriptionBox _description;
    private readonly ProjectVersionBox _version;
    private readonly ProjectPublisherSelector _publisherSelector;
    private readonly ProjectCopyrightBox _copyright;
    private readonly ProjectLicenseBox _license;
    private readonly ProjectWebsiteBox _url;
    private readonly Button _publishersEditButton;
    private readonly Button _copyrightSetButton;

    public Result Result
    {
        get
        {
            var success = _name.Result.Success
                && _version.Result.Success
                && _publisherSelector.Result.Success
                && _url.Result.Success;
            var message = string.Empty;

            // NOTE: Return the first failing message without aggregating messages.
            if (_name.Result.Failure) { message = _name.Result.Message; }
            else if (_version.Result.Failure) { message = _version.Result.Message; }
            else if (_publisherSelector.Result.Failure) { message = _publisherSelector.Result.Message; }
            else if (_url.Result.Failure) { message = _url.Result.Message; }

            return success
                ? Result.Ok
                : Result.Fail(message);
        }
    }

    public event ValidatedContextHandler? Edited;

    public ProjectIdentityBox(RCE rce, IProject project)
        : base(rce, project)
    {
        // The id is shown for reference only and UpdateProject never writes it back.
        _id = new TextBox { ReadOnly = true, BackgroundColor = Themes.ThemeRegistry.ActiveTheme.FieldColor };
        _publishersEditButton = new Button { Text = "Edit".Localize(), Style = "dialogs.button" };
        _copyrightSetButton = new Button { Text = ProjectCopyrightBox.Default, Style = "dialogs.button" };

        // Uppercased once here, so the text does not follow later changes to the project id.
        _id.Text = project.Id.ToString().ToUpper();

        // Each child editor is given the same project and loads its starting value from it; for
        // the editors shown, values return to the project only through their UpdateProject.
        _icons = new ProjectIconBox(rce, m_project);
        _name = new ProjectNameBox(rce, m_project);
        _description = new ProjectDescriptionBox(rce, m_project);
        _version = new ProjectVersionBox(rce, m_project);
        _publisherSelector = new ProjectPublisherSelector(rce, m_project);
        _copyright = new ProjectCopyrightBox(rce, m_project);
        _license = new ProjectLicenseBox(rce, m_project);
        _url = new ProjectWebsiteBox(rce, m_project);

        // Each child's Edited goes through OnChanged, which drops the child argument and reports
        // this box instead.
        _name.Edited += OnChanged;
        _description.Edited += OnChanged;
        _version.Edited += OnChanged;
        _publisherSelector.Edited += OnChanged;
        _copyright.Edited += OnChanged;
        _license.Edited += OnChanged;
        _url.Edited += OnChanged;

        _publishersEditButton.Click += OnEditPublishIdentity;
        _copyrightSetButton.Click += OnSetCopyright;

        Style = "dialogs.tableContent";

        // Schema.
        Rows.Add(new()
        {
            Cells =
            {
                new Label(),
                new TableCell { ScaleWidth = true, Control = _icons }
            }
        });
        Rows.Add(new()
        {
            Cells =
            {
                new Label { Text = "Id".Localize(), Font = SystemFonts.Bold(), Style = "publishDialog.leftLabel" },
                new TableCell { ScaleWidth = true, Control = _id }
            }
        });
        Rows.Add(new()
        {
            Cells =
            {
                new Label { Text = "Name".Localize(), Font = SystemFonts.Bold(), Style = "publishDialog.leftLabel" },
                new TableCell { ScaleWidth = true, Control = _name }
            }
        });
        // ScaleHeight gives the description row the table's spare vertical space, so the
        // description editor grows with the dialog.
        Rows.Add(new()
        {
            Cells =
            {
                new Label { Text = "Description".Localize(), Style = "publishDialog.leftLabelTop" },
                new TableCell { ScaleWidth = true, Control = _description }
            },
            ScaleHeight = true
        });
        Rows.Add(new()
        {
            Cells =
            {
                new Label { Text = "Version".Localize(), Font = SystemFonts.Bold(), Style = "publishDialog.leftLabel" },
                new TableCell { ScaleWidth = true, Control = _version }
            }
        });
        // The author cell nests a one-row table so the selector stretches while the Edit button
        // keeps its natural width.
        Rows.Add(new()
        {
            Cells =
            {
                new Label { Text = "Author".Localize(), Font = SystemFonts.Bold(), Style = "publishDialog.leftLabel" },
                new TableCell
                {
                    ScaleWidth = true,
                    Control = new TableLayout {
                        Style = "dialogs.tableLayout",
                        Rows =
                        {
                            new ()
                            {
                                Cells =
                                {
                                    new TableCell { ScaleWidth = true, Control = _publisherSelector },
                                    _publishersEditButton,
                                }
                            }
                        }
                    }
                }
            }
        });
        Rows.Add(new()
        {
            Cells =
            {
                new Label { Text = "Copyright".Localize(), Style = "publishDialog.leftLabel" },
                new TableCell
                {
                    ScaleWidth = true,
                    Control = new TableLayout {
                        Style = "dialogs.tableLayout",
                        Rows =
                        {
                            new ()
                            {
                                Cells =
                                {
                                    new TableCell { ScaleWidth = true, Control = _copyright },
                                    _copyrightSetButton,
                                }
                            }
                        }
                    }
                }
            }
        });
        Rows.Add(new()
        {
            Cells =
            {
                new Label { Text = "License".Localize(), Style = "publishDialog.leftLabel" },
                new TableCell { ScaleWidth = true, Control = _license }
            }
        });
        Rows.Add(new()
        {
            Cells =
            {
                new Label { Text = "URL".Localize(), Style = "publishDialog.leftLabel" },
                new TableCell { ScaleWidth = true, Control = _url }
            }
        });
    }

    /// <summary>
    /// Does not consult Result; the version editor rebuilds its version here and throws when its
    /// fields do not parse, so callers may need to check Result first.
    /// </summary>
    public void UpdateProject()
    {
        _icons.UpdateProject();
        _name.UpdateProject();
        _description.UpdateProject();
        _version.UpdateProject();
        _publisherSelector.UpdateProject();
        _copyright.UpdateProject();
        _license.UpdateProject();
        _url.UpdateProject();
    }

    public override void UpdateStyle(RCE rce)
    {
        base.UpdateStyle(rce);

        // The version and URL editors implement IStyledControl explicitly, so they are reached
        // through casts below.
        _icons.UpdateStyle(rce);
        _name.UpdateStyle(rce);
        _description.UpdateStyle(rce);
        ((IStyledControl)_version).UpdateStyle(rce);
        _publisherSelector.UpdateStyle(rce);
        _copyright.UpdateStyle(rce);
        _license.UpdateStyle(rce);
        ((IStyledControl)_url).UpdateStyle(rce);
    }

    private void OnChanged(IValidatedContext field) => Edited?.Invoke(this);

    private void OnEditPublishIdentity(object? sender, EventArgs e)
    {
        // Opens the modal publishers dialog; the selector rebuilds its list and revalidates once
        // the dialog closes.
        _publisherSelector.Edit();
    }

    private void OnSetCopyright(object? sender, EventArgs e)
    {
        _copyright.SetToDefault(_publisherSelector.SelectedPublisher);
    }
}
