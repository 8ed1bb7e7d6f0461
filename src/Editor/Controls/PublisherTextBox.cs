using RhinoCodeEditor.Controls;
namespace RhinoCodeEditor.Editor.Controls
{
	/// <summary>
	/// A text box for a publisher's value.
	/// </summary>
	class PublisherTextBox : ValidatedTextBox, IStyledControl
	{
		#region Overrides

		/// <summary>
		/// These fields accept any text, empty included, so they never fail.
		/// </summary>
		public override void Validate()
		{
		}

		#endregion

		#region IStyledControl

		StyleScope IStyledControl.StyleScope { get; }

		void IStyledControl.UpdateStyle(RCE rce)
		{
			UpdateTheme();
		}

		#endregion
	}
}
