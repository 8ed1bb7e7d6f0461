/*
 * Base table layout for panels that edit a project. It keeps the editor and the project for
 * subclasses. It restyles itself from the theme, and its style scope defaults to Theme but
 * subclasses may reassign it.
 */
using Rhino.Runtime.Code.Projects;
using RhinoCodeEditor.Controls;
namespace RhinoCodeEditor.Editor.Controls
{
	/// <summary>
	/// Represents a control container for a project definition layout.
	/// </summary>
	abstract class ProjectContainer : BaseTableLayout, IStyledControl
	{
		protected readonly RCE m_rce;
		protected readonly IProject m_project;

		#region IStyledControl

		public StyleScope StyleScope { get; protected set; } = Editor.StyleScope.Theme;

		#endregion

		#region Methods

		public ProjectContainer(RCE rce, IProject project)
		{
			m_rce = rce;
			m_project = project;
		}

		public virtual void UpdateStyle(RCE rce)
		{
			UpdateTheme();
		}

		#endregion
	}
}
