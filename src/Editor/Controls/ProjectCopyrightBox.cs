#region Usings

using System;
using Rhino.Runtime.Code.Projects;
using static Rhino.UI.Localization;

#endregion

namespace RhinoCodeEditor.Editor.Controls;

/// <summary>
///     Represents the copyright value box
/// </summary>
sealed class ProjectCopyrightBox : ProjectTextBox
{
  #region Constructor

  public ProjectCopyrightBox(RCE rce, IProject project) : base(rce, project) => Text = m_project.Identity.Copyright;

  #endregion

  #region Static Objects

  /// <summary>
  ///     The default pre-fix copyright <see cref="string"/>
  /// </summary>
  public static string Default { get; } = $"{LocalizeString("Copyright ©", 515)}";

  #endregion

  #region Validation

  public override void Validate() { }
  public void SetToDefault(PublisherIdentity publisher)
  {
    // Builds the localized prefix and the current year, followed by the publisher's name when a
    // publisher is given.
    if (publisher is null) Text = $"{Default} {DateTime.Now.Year}";
    else Text = $"{Default} {DateTime.Now.Year} {publisher.Name}";
  }

  #endregion

  #region Update

  public override void UpdateProject() => m_project.Identity.Copyright = Text;

  #endregion
}
