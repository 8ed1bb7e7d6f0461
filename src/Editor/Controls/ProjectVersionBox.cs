/*
 * Edits a project version as separate major, minor and patch boxes plus a pre-release check box,
 * with a label that previews the resulting build version as the user types. Every change re-parses
 * the boxes through CreateVersion, stores the outcome in Result, recolors the boxes to mark errors
 * and raises Edited. The same parsing backs Validate and UpdateProject, so the project receives
 * the version the preview was built from.
 */
using Eto.Drawing;
using Eto.Forms;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Projects;

using RhinoCodeEditor.Controls;

using System;

namespace RhinoCodeEditor.Editor.Controls;

sealed class ProjectVersionBox : ValidatedTableLayout, IStyledControl
{
    private readonly IProject _project;
    /// <summary>
    /// Colors saved from before an error mark so they can be restored; the error colors themselves
    /// come from the active theme.
    /// </summary>
    private Color _defaultTextColor;
    private Color _defaultBackgroundColor;
    private Color _errorTextColor;
    private Color _errorColor;
    private readonly VersionBox _major;
    private readonly VersionBox _minor;
    private readonly VersionBox _patch;
    private readonly CheckBox _preRelease;
    private readonly Label _buildVersion;

    public ProjectVersionBox(RCE rce, IProject project)
    {
        _project = project;
        // A project without a version starts from ProjectVersion.Default; a missing patch shows as
        // an empty box, and any non-empty metadata ticks pre-release.
        var version = project.Identity.Version ?? ProjectVersion.Default;

        _major = new VersionBox { Text = version.Major.ToString() };
        _minor = new VersionBox { Text = version.Minor.ToString() };
        _patch = new VersionBox { Text = version.Patch is uint patch ? patch.ToString() : string.Empty };
        _preRelease = new CheckBox { Text = "Pre-release".Localize(), Checked = !string.IsNullOrEmpty(version.Metadata) };
        _buildVersion = new Label { VerticalAlignment = VerticalAlignment.Center };

        Rows.Add(new TableRow
        {
            Cells =
            {
                _major, new Label { Text = "." }, _minor, new Label { Text = "." }, _patch,
                _preRelease,
                new TableCell { ScaleWidth = true, Control = _buildVersion },
            }
        });

        _major.TextChanged += OnTextChanged;
        _minor.TextChanged += OnTextChanged;
        _patch.TextChanged += OnTextChanged;
        _preRelease.CheckedChanged += OnTextChanged;

        // Validates once at construction so Result and the preview are set before any edit.
        ValidateInput();
    }

    public override void Validate() => CreateVersion();

    StyleScope IStyledControl.StyleScope { get; }

    /// <summary>
    /// Reloads colors from the active theme and resets the text color of all three boxes;
    /// background colors are left as they are.
    /// </summary>
    void IStyledControl.UpdateStyle(RCE rce)
    {
        UpdateTheme();

        var theme = Themes.ThemeRegistry.ActiveTheme;
        _defaultTextColor = theme.ActiveTextColor;
        _errorTextColor = theme.MessageTextColor;
        _errorColor = theme.MessageErrorColor;

        _major.TextColor = _defaultTextColor;
        _minor.TextColor = _defaultTextColor;
        _patch.TextColor = _defaultTextColor;
    }

    class VersionBox : BaseTextBox
    {
        public VersionBox()
        {
            Width = 50;
        }
    }

    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        // Reapplies the error mark when shown, so an invalid starting version appears marked.
        UpdateErrorMark();
    }

    private void OnTextChanged(object? sender, EventArgs e)
    {
        ValidateInput();
        OnEdited();
    }

    private void ValidateInput()
    {
        // Real-time Build Version reprensentation
        try
        {
            // The label shows the build version derived from the typed version; any parse error
            // shows "???" and its message becomes the failure message.
            _buildVersion.Text = CreateBuildVersion().ToString();
            Result = Result.Ok;
            UpdateErrorMark();
        }
        catch (Exception ex)
        {
            _buildVersion.Text = "???";
            Result = Result.Fail(ex.Message);
            UpdateErrorMark();
        }
    }

    /// <summary>
    /// The major box stands for all three. Colors change only when the mark state differs, and
    /// current colors are saved as defaults before the error colors are painted, so repeated
    /// failures never overwrite the saved defaults with error colors.
    /// </summary>
    private void UpdateErrorMark()
    {
        if (Result.Success)
        {
            if (_major.TextColor == _errorTextColor)
            {
                _major.TextColor = _defaultTextColor;
                _minor.TextColor = _defaultTextColor;
                _patch.TextColor = _defaultTextColor;
            }

            if (_major.BackgroundColor == _errorColor)
            {
                _major.BackgroundColor = _defaultBackgroundColor;
                _minor.BackgroundColor = _defaultBackgroundColor;
                _patch.BackgroundColor = _defaultBackgroundColor;
            }
        }
        else
        {
            if (_major.TextColor != _errorTextColor)
            {
                _defaultTextColor = _major.TextColor;
                _major.TextColor = _errorTextColor;

                _minor.TextColor = _errorTextColor;
                _patch.TextColor = _errorTextColor;
            }

            if (_major.BackgroundColor != _errorColor)
            {
                _defaultBackgroundColor = _major.BackgroundColor;
                _major.BackgroundColor = _errorColor;

                _minor.BackgroundColor = _errorColor;
                _patch.BackgroundColor = _errorColor;
            }
        }
    }

    public void UpdateProject()
    {
        _project.Identity.Version = CreateVersion();
    }

    private ProjectVersion CreateBuildVersion() => CreateVersion().BuildVersion;

    private ProjectVersion CreateVersion()
    {
        // Major and minor must be non-empty unsigned integers; uint.TryParse rejects values such
        // as "-1" or "1.2".
        if (string.IsNullOrEmpty(_major.Text) || string.IsNullOrEmpty(_minor.Text))
        { throw new Exception("Major and Minor are required".Localize()); }

        if (!uint.TryParse(_major.Text, out var major))
        { throw new Exception("Bad Major format".Localize()); }
        if (!uint.TryParse(_minor.Text,
            out var minor))
        { throw new Exception("Bad Minor format".Localize()); }

        // uint.MaxValue marks a blank patch: for "1", "2" and "" with pre-release ticked, this
        // builds ProjectVersion(1, 2, "beta"), and a typed patch of 4294967295 is treated the same
        // as blank.
        var patch = uint.MaxValue;
        if (!string.IsNullOrEmpty(_patch.Text) && !uint.TryParse(_patch.Text,
            out patch))
        { throw new Exception("Bad Patch format".Localize()); }

        // Pre-release always maps to the fixed metadata "beta", so any other stored metadata is
        // replaced when the version is rebuilt.
        var metadata = _preRelease.Checked == true ? "beta" : string.Empty;
        var version = patch == uint.MaxValue
            ? new ProjectVersion(major, minor, metadata)
            : new ProjectVersion(major, minor, patch, metadata);
        return version;
    }
}
