/*
 * Edits the project's description in a box 50 units tall, loading it from the project identity and
 * writing it back in UpdateProject, with no validation.
 */
#region Usings

using Rhino.Runtime.Code.Projects;

#endregion

namespace RhinoCodeEditor.Editor.Controls;

/// <summary>
///     Represents the description value box
/// </summary>
sealed class ProjectDescriptionBox : ProjectTextBox
{
  #region Constructor

  public ProjectDescriptionBox(RCE rce, IProject project) : base(rce, project)
  {
    Text = m_project.Identity.Description;
    Height = 50;
  }

  #endregion

  #region Validation

  public override void Validate() { }

  #endregion

  #region Update

  public override void UpdateProject() => m_project.Identity.Description = Text;

  #endregion
}
