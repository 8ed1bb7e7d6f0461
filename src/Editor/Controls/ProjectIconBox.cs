/*
 * Lets the user pick the project's icon as an SVG set, starting from the stored image or an empty
 * set when none exists. Each selection change raises Edited after the base handling runs.
 * UpdateProject stores the current Svgs back into the project identity.
 */
#region Usings

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Projects;
using RhinoCodeEditor.Controls;

#endregion

namespace RhinoCodeEditor.Editor.Controls;

/// <summary>
///     Represents the package icon selector control
/// </summary>
sealed class ProjectIconBox : SVGSelector, IValidatedContext, IStyledControl
{
  private readonly IProject m_project;
  public Result Result { get; private set; } = Result.Ok;

  public ProjectIconBox(RCE rce, IProject project)
    : base(project.Identity.Image ?? ImageSet.Empty)
  {
    m_project = project;
  }

  StyleScope IStyledControl.StyleScope { get; }
  public void UpdateStyle(RCE rce) { }

  public event ValidatedContextHandler Edited;
  public void UpdateProject() => m_project.Identity.Image = Svgs;
  protected override void OnSelectionChanged(Appearance appearance)
  {
    base.OnSelectionChanged(appearance);

    Edited?.Invoke(this);
  }
}
