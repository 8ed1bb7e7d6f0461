/*
 * Binds the project identity URL to a URL box that inherits its validation from its base;
 * UpdateProject writes the URL back, and restyling only refreshes the theme.
 */
using Rhino.Runtime.Code.Projects;

using RhinoCodeEditor.Controls;

namespace RhinoCodeEditor.Editor.Controls;

sealed class ProjectWebsiteBox : ValidatedUrlBox, IStyledControl
{
    private readonly IProject m_project;

    public ProjectWebsiteBox(RCE rce, IProject project)
    {
        m_project = project;
        Url = project.Identity.Url;
    }

    public void UpdateProject() => m_project.Identity.Url = Url;

    StyleScope IStyledControl.StyleScope { get; }

    void IStyledControl.UpdateStyle(RCE rce) => UpdateTheme();
}
