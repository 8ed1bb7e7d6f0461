/*
 * Text box for a publisher's email that signals failure by throwing from Validate. Empty text is
 * rejected as required, and text that MailAddress cannot parse is rejected as invalid.
 */
using Rhino.UI;
using RhinoCodeEditor.Controls;
namespace RhinoCodeEditor.Editor.Controls
{
	/// <summary>
	/// A text box control for the email address of a publisher.
	/// </summary>
	sealed class PublisherEmailBox : ValidatedTextBox, IStyledControl
	{
		#region IStyledControl

		StyleScope IStyledControl.StyleScope { get; }

		void IStyledControl.UpdateStyle(RCE rce)
		{
			UpdateTheme();
		}

		#endregion

		#region Overrides

		public override void Validate()
		{
			if (string.IsNullOrEmpty(Text))
			{
				throw new Exception(Localization.LocalizeString("Email is required", 463));
			}

			try
			{
				// MailAddress is constructed only to parse the text. Any exception it throws is
				// replaced by the localized invalid-address message.
				new System.Net.Mail.MailAddress(Text);
			}
			catch
			{
				throw new Exception(Localization.LocalizeString("Invalid email address", 464));
			}
		}

		#endregion
	}
}
