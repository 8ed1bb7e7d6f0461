using Eto.Forms;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;

using System;
using System.IO;

namespace RhinoCodeEditor.Editor.Controls;

sealed class ProjectPathBox : ProjectTextBox
{
    /// <summary>
    /// Null when the project has no storage yet, such as a project that was never saved.
    /// </summary>
    private readonly Uri? _projectUri;

    /// <summary>
    /// Gets the URI of the current path.
    /// </summary>
    public Uri? Path
    {
        get => Text.ToUri(UriKind.RelativeOrAbsolute);
        set
        {
            // A null assignment leaves the current text unchanged.
            if (value is null) { return; }
            Text = value.ToPath();
        }
    }

    public ProjectPathBox(RCE rce, IProject project) : base(rce, project)
    {
        _projectUri = m_project.Storage?.Uri;

        // NOTE: Try to show path information as a relative path.
        // If build path has been set.
        var buildPath = m_project.Settings.BuildPath;
        if (buildPath is not null)
        {
            // Relative format:
            // https://www.rfc-editor.org/rfc/rfc3986#section-4.2
            if (buildPath.IsAbsoluteUri)
            {
                // If project path does not exist, then there is no base path, so best to just show absolute build path.
                var projectParent = _projectUri?.GetParentUri();
                // A build path under the project's folder is shown relative to it; for example, a
                // folder "C:/P" and a build path "C:/P/build" show as "build".
                if (projectParent is not null && projectParent.IsBaseOf(buildPath))
                {
                    Text = projectParent.GetRelativeUri(buildPath).ToPath();
                    return;
                }
            }

            // Relative build paths are shown as stored, and absolute paths outside the project
            // folder are shown in full.
            Text = buildPath.IsAbsoluteUri
                ? buildPath.ToPath()
                : buildPath.ToString();
            return;
        }

        // NOTE: Cannot get build path (and never saved). Show default with the project name.
        Text = System.IO.Path.Combine(ProjectSettings.DefaultBuildPath.ToString(), m_project.Identity.Name);
    }

    public override void Validate()
    {
        // NOTE: This throws when Text is not a valid URI.
        var uri = Text.ToUri(UriKind.RelativeOrAbsolute);
    }

    public override void UpdateProject()
    {
        // An unparsable text makes Path throw here too, so Validate should pass before this is
        // called.
        var buildPath = Path;
        if (buildPath is not null)
        { m_project.Settings.BuildPath = buildPath; }
    }

    public void OpenPath()
    {
        var path = Path;
        if (path is not null)
        {
            var rootPath = _projectUri?.GetParentUri();
            if (rootPath is null)
            {
                // A relative path cannot be resolved without a saved project folder, so the error
                // is reported through Result instead of opening a browser.
                Result = Result.Fail("Project is not saved yet".Localize());
                OnEdited();
                return;
            }
            RCE.OpenFileBrowser(new Uri(rootPath, path));
        }
    }
}
