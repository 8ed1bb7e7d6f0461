/*
 * Edits the project's identity name: an empty name fails validation with "Name is required", and
 * the constructor validates at once when the stored name is blank.
 */
using Rhino.Runtime.Code.Projects;

using System;

namespace RhinoCodeEditor.Editor.Controls;

sealed class ProjectNameBox : ProjectTextBox
{
    public ProjectNameBox(RCE rce, IProject project) : base(rce, project)
    {
        Text = m_project.Identity.Name;
        if (string.IsNullOrWhiteSpace(Text))
        { ValidateInput(); }
    }

    public override void Validate()
    {
        if (string.IsNullOrEmpty(Text))
        { throw new Exception("Name is required".Localize()); }
    }

    public override void UpdateProject()
    {
        m_project.Identity.Name = Text;
    }
}
