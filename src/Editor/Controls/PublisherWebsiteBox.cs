using RhinoCodeEditor.Controls;
namespace RhinoCodeEditor.Editor.Controls
{
	/// <summary>
	/// Represents a text box to manage a publisher's website url.
	/// </summary>
	sealed class PublisherWebsiteBox : ValidatedUrlBox, IStyledControl
	{
		#region IStyledControl

		StyleScope IStyledControl.StyleScope { get; }

		/// <summary>
		/// Restyling only. URL checking comes from ValidatedUrlBox.
		/// </summary>
		void IStyledControl.UpdateStyle(RCE rce)
		{
			UpdateTheme();
		}

		#endregion
	}
}
