/*
 * Base text box for editing one project setting. Subclasses receive the editor and the project and
 * must implement UpdateProject. Styling reapplies the theme, and the unassigned StyleScope keeps
 * its default value.
 */
using Rhino.Runtime.Code.Projects;
using RhinoCodeEditor.Controls;
namespace RhinoCodeEditor.Editor.Controls
{
	/// <summary>
	/// Represents a text box for a project's definition.
	/// </summary>
	abstract class ProjectTextBox : ValidatedTextBox, IStyledControl
	{
		protected readonly RCE m_rce;
		protected readonly IProject m_project;

		protected ProjectTextBox(RCE rce, IProject project)
		{
			m_rce = rce;
			m_project = project;
		}

		#region Methods

		public abstract void UpdateProject();

		#endregion

		#region IStyledControl

		StyleScope IStyledControl.StyleScope { get; }

		public void UpdateStyle(RCE rce)
		{
			UpdateTheme();
		}

		#endregion
	}
}
