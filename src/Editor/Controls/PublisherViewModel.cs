/*
 * Holds the editable fields of one publisher and raises PropertyChanged on every assignment,
 * including the validation result that the editing panel sets. It remembers the identity it was
 * loaded from, for matching. It builds a new identity from the current fields only while the
 * stored validation result is not a failure.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RhinoCodeEditor.Editor.Controls
{
	/// <summary>
	/// Represents a view-model for manipulating publisher data.
	/// </summary>
	sealed class PublisherViewModel : INotifyPropertyChanged
	{
		#region Fields

		Result _result = Result.Ok;
		string _email = string.Empty;
		string _name = string.Empty;
		string _company = string.Empty;
		string _phone = string.Empty;
		string _address = string.Empty;
		string _country = string.Empty;
		Uri _url = StorageExtensions.EmptyUri;

		#region INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		void OnPropertyChanged([CallerMemberName] string memberName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
		}

		#endregion

		#endregion

		#region Properties

		public Result ValidationResult
		{
			get
			{
				return _result;
			}
			set
			{
				// Every setter raises the event even when the value is unchanged, and inside the
				// list each raise triggers a full reset.
				_result = value;
				OnPropertyChanged();
			}
		}

		public string Email
		{
			get
			{
				return _email;
			}
			set
			{
				_email = value;
				OnPropertyChanged();
			}
		}

		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
				OnPropertyChanged();
			}
		}

		public string Company
		{
			get
			{
				return _company;
			}
			set
			{
				_company = value;
				OnPropertyChanged();
			}
		}

		public string Phone
		{
			get
			{
				return _phone;
			}
			set
			{
				_phone = value;
				OnPropertyChanged();
			}
		}

		public string Address
		{
			get
			{
				return _address;
			}
			set
			{
				_address = value;
				OnPropertyChanged();
			}
		}

		public string Country
		{
			get
			{
				return _country;
			}
			set
			{
				_country = value;
				OnPropertyChanged();
			}
		}

		public Uri Url
		{
			get
			{
				return _url;
			}
			set
			{
				_url = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Set only by the loading constructor. Models made with the parameterless constructor keep
		/// Empty, and field edits never update it.
		/// </summary>
		public PublisherIdentity Identity { get; } = PublisherIdentity.Empty;

		#endregion

		#region Methods

		public PublisherViewModel()
		{
			// Defaults for a newly added entry. The other fields stay empty, the url stays the
			// empty uri, and the validation result starts as Ok.
			Email = "author@company.com";
			Name = "Author";
		}

		public PublisherViewModel(PublisherIdentity publisher)
		{
			Email = publisher.Email;
			Name = publisher.Name;
			Company = publisher.Company;
			Phone = publisher.Phone;
			Address = publisher.Address;
			Country = publisher.Country;
			Url = publisher.Url;
			Identity = publisher;
		}

		public bool TryCreateIdentity(out PublisherIdentity publisher)
		{
			// Validity is not checked again here; this relies on the ValidationResult last set by
			// the editing panel, so a model that was never edited counts as valid.
			if (ValidationResult.Failure)
			{
				publisher = null;
				return false;
			}

			publisher = CreateIdentity();
			return true;
		}

		public PublisherIdentity CreateIdentity()
		{
			// Throwing counterpart of TryCreateIdentity, for callers that expect the data to be
			// valid.
			if (ValidationResult.Failure)
			{
				throw new Exception("Can not create publisher identity from invalid data");
			}

			return new PublisherIdentity(Email, Name, Company, Phone, Address, Country, Url);
		}

		#endregion
	}
}
