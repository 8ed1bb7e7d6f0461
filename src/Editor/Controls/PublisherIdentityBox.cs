/*
 * Edits one publisher identity as a form of seven labeled fields, with the email label in bold to
 * mark it as required. Setting Publisher copies the model into the fields. After that, each field
 * edit writes back into the model, refreshes the model's combined validation result and raises
 * Edited. Only the email and website boxes take part in validation, and the other boxes accept any
 * text. Publisher must be set before any field is edited, because the handlers write to the model
 * without a null check.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editing;
using RhinoCodeEditor.Controls;
namespace RhinoCodeEditor.Editor.Controls
{
	/// <summary>
	/// Represents a panel for managing a publisher identity.
	/// </summary>
	sealed class PublisherIdentityBox : BaseTableLayout, IValidatedContext, IStyledControl
	{
		#region Fields

		readonly PublisherEmailBox _email;
		readonly PublisherTextBox _name;
		readonly PublisherTextBox _company;
		readonly PublisherTextBox _phone;
		readonly PublisherTextBox _address;
		readonly PublisherTextBox _country;
		readonly PublisherWebsiteBox _website;

		/// <summary>
		/// Null until Publisher receives a non-null value. Null assignments are ignored, so once
		/// set, the model cannot be cleared back to null.
		/// </summary>
		PublisherViewModel _vm;

		#region IValidatedContext

		public Result Result
		{
			// Valid only when both email and website pass. When both fail, the website message
			// wins because it is checked last; for example, an empty email with a bad url reports
			// the url error.
			get
			{
				bool isValid = _email.Result.Success && _website.Result.Success;
				string validationMessage = string.Empty;
				if (_email.Result.Failure)
					validationMessage = _email.Result.Message;
				if (_website.Result.Failure)
					validationMessage = _website.Result.Message;

				return isValid ? Result.Ok : Result.Fail(validationMessage);
			}
		}

		public event ValidatedContextHandler Edited;

		#endregion

		#region IStyledControl

		StyleScope IStyledControl.StyleScope { get; }

		/// <summary>
		/// Restyles itself, then each child field. The casts are needed because every field box
		/// implements UpdateStyle explicitly.
		/// </summary>
		public void UpdateStyle(RCE rce)
		{
			UpdateTheme();

			((IStyledControl)_email).UpdateStyle(rce);
			((IStyledControl)_name).UpdateStyle(rce);
			((IStyledControl)_company).UpdateStyle(rce);
			((IStyledControl)_phone).UpdateStyle(rce);
			((IStyledControl)_address).UpdateStyle(rce);
			((IStyledControl)_country).UpdateStyle(rce);
			((IStyledControl)_website).UpdateStyle(rce);
		}

		#endregion

		#endregion

		#region Constructors

		/// <summary>
		/// One labeled row per field; each field writes its edits into the bound model.
		/// </summary>
		public PublisherIdentityBox()
		{
			_email = new PublisherEmailBox();
			_name = new PublisherTextBox();
			_company = new PublisherTextBox();
			_phone = new PublisherTextBox();
			_address = new PublisherTextBox();
			_country = new PublisherTextBox();
			_website = new PublisherWebsiteBox();

			_email.Edited += EmailEdited;
			_name.Edited += NameEdited;
			_company.Edited += CompanyEdited;
			_phone.Edited += PhoneEdited;
			_address.Edited += AddressEdited;
			_country.Edited += CountryEdited;
			_website.Edited += WebsiteEdited;

			// The required flag only changes the label font; it enforces nothing, since the email
			// box's own Validate does the checking.
			Style = "dialogs.tableContent";
			AddRow("Email".Localize(), _email, true);
			AddRow("Name".Localize(), _name, false);
			AddRow("Company".Localize(), _company, false);
			AddRow("Phone".Localize(), _phone, false);
			AddRow("Address".Localize(), _address, false);
			AddRow("Country".Localize(), _country, false);
			AddRow("Website".Localize(), _website, false);
		}

		void AddRow(string label, Control field, bool required)
		{
			Rows.Add(new TableRow
			{
				Cells =
				{
					new Label { Text = label, Font = required ? SystemFonts.Bold() : SystemFonts.Default(), Style = "publishDialog.leftLabel" },
					new TableCell { ScaleWidth = true, Control = field }
				}
			});
		}

		#endregion

		#region Properties

		public PublisherViewModel Publisher
		{
			get
			{
				return _vm;
			}
			set
			{
				// A null value is ignored, leaving the previous model and the field texts in
				// place.
				if (value == null)
					return;

				_vm = value;
				_email.Text = _vm.Email;
				_name.Text = _vm.Name;
				_company.Text = _vm.Company;
				_phone.Text = _vm.Phone;
				_address.Text = _vm.Address;
				_country.Text = _vm.Country;
				_website.Url = _vm.Url;
			}
		}

		#endregion

		#region Events

		/// <summary>
		/// Each handler copies one field into the model and replaces the model's ValidationResult
		/// with the combined result of all fields. The model therefore carries the validity of the
		/// whole identity. Edited is raised only after the model is updated.
		/// </summary>
		void EmailEdited(IValidatedContext field)
		{
			_vm.Email = _email.Text;
			// Result reads the validation state of the boxes, not of the model, so it reflects the
			// field values rather than the copied data.
			_vm.ValidationResult = Result;
			Edited?.Invoke(this);
		}

		void NameEdited(IValidatedContext field)
		{
			_vm.Name = _name.Text;
			_vm.ValidationResult = Result;
			Edited?.Invoke(this);
		}

		void CompanyEdited(IValidatedContext field)
		{
			_vm.Company = _company.Text;
			_vm.ValidationResult = Result;
			Edited?.Invoke(this);
		}

		void PhoneEdited(IValidatedContext field)
		{
			_vm.Phone = _phone.Text;
			_vm.ValidationResult = Result;
			Edited?.Invoke(this);
		}

		void AddressEdited(IValidatedContext field)
		{
			_vm.Address = _address.Text;
			_vm.ValidationResult = Result;
			Edited?.Invoke(this);
		}

		void CountryEdited(IValidatedContext field)
		{
			_vm.Country = _country.Text;
			_vm.ValidationResult = Result;
			Edited?.Invoke(this);
		}

		void WebsiteEdited(IValidatedContext field)
		{
			_vm.Url = _website.Url;
			_vm.ValidationResult = Result;
			Edited?.Invoke(this);
		}

		#endregion
	}
}
