using Rhino.Runtime.Code.Projects;

namespace RhinoCodeEditor.Editor.Controls;

/// <summary>
/// License text is free-form and copied to the project as typed.
/// </summary>
sealed class ProjectLicenseBox : ProjectTextBox
{
    public ProjectLicenseBox(RCE rce, IProject project) : base(rce, project)
    {
        Text = m_project.Identity.License;
    }

    public override void Validate()
    {
        // Nothing to do.
        // There are no rules for validating a license.
    }

    public override void UpdateProject()
    {
        m_project.Identity.License = Text;
    }
}
