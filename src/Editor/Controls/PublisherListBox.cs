/*
 * Lists the saved publishers as editable view-models and lets the user add, remove and select one.
 * The inner collection watches each item, so editing a property of any publisher resets the whole
 * list and its item text is redrawn. Selection changes are announced as a change of
 * SelectedPublisher. Save writes every item whose validation has not failed back to the registry
 * and drops the rest.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.Controls;
using Eto.Forms;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RhinoCodeEditor.Editor.Controls
{
	/// <summary>
	/// Represents a panel for managing a list of publishers.
	/// </summary>
	sealed class PublisherListBox : HeaderedPanel, IStyledControl, INotifyPropertyChanged
	{
		#region Types

		/// <summary>
		/// Subscribes to each item's PropertyChanged on insert and unsubscribes on remove, so
		/// removed models stop raising list updates. Any item change is reported as a Reset, which
		/// makes the bound list reload all of its entries.
		/// </summary>
		sealed class PublishersCollection : ObservableCollection<PublisherViewModel>
		{

			protected override void InsertItem(int index, PublisherViewModel item)
			{
				base.InsertItem(index, item);
				item.PropertyChanged += OnItemPropertyChanged;
			}

			protected override void RemoveItem(int index)
			{
				// The handler is detached before the base removal, while this[index] still refers
				// to the item being removed.
				this[index].PropertyChanged -= OnItemPropertyChanged;
				base.RemoveItem(index);
			}

			void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
			{
				OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
					System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
			}
		}

		#endregion

		#region Fields

		readonly PublishersCollection _publishers;
		readonly IconButton _addItemButton;
		readonly IconButton _removeItemButton;
		readonly ListBox _publishersList;

		#region INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		void OnPropertyChanged([CallerMemberName] string memberName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
		}

		#endregion

		#region IStyledControl

		StyleScope IStyledControl.StyleScope { get; }

		public void UpdateStyle(RCE rce)
		{
			UpdateTheme();
			_addItemButton.UpdateStyle(rce);
			_removeItemButton.UpdateStyle(rce);
		}

		#endregion

		#endregion

		#region Constructors

		/// <summary>
		/// Lists the publishers of the editor's configs, with add and remove buttons in the header.
		/// </summary>
		public PublisherListBox()
		{
			_publishers = new PublishersCollection();
			foreach (var publisher in RCE.Publishers)
				_publishers.Add(new PublisherViewModel(publisher));

			_addItemButton = new IconButton("editor.controls.addItem") { ToolTip = "Add Author".Localize() };
			_removeItemButton = new IconButton("editor.controls.removeItem") { ToolTip = "Remove Author".Localize() };
			_addItemButton.Click += OnAddItem;
			_removeItemButton.Click += OnRemoveItem;
			m_header.RightTray.AddToTray(_addItemButton, false);
			m_header.RightTray.AddToTray(_removeItemButton, false);

			_publishersList = new ListBox
			{
				ItemTextBinding = Binding.Delegate<PublisherViewModel, string>(p => string.IsNullOrWhiteSpace(p.Name) ? p.Email : $"{p.Name} ({p.Email})"),
				DataStore = _publishers,
			};
			_publishersList.SelectedIndexChanged += OnSelectedPublisherChanged;

			Title = "Authors".Localize();
			m_container.Content = _publishersList;
			Width = 250;
		}

		#endregion

		#region Properties

		public PublisherViewModel SelectedPublisher
		{
			get
			{
				// With no selection, a fresh default view-model is returned instead of null. It is
				// not in the list, so edits made to it are never saved.
				if (_publishersList.SelectedIndex >= 0)
					return _publishers.ElementAt(_publishersList.SelectedIndex);
				return new PublisherViewModel();
			}
		}

		#endregion

		#region Methods

		public void Save()
		{
			// Invalid items produce null from the Select and OfType drops them, so the registry
			// receives only valid identities. The whole registry is replaced, which also carries
			// over removals.
			RCE.Publishers = new RCE.PublishersRegistry(
				_publishers.Select(pvm => pvm.TryCreateIdentity(out var identity) ? identity : null)
				.OfType<PublisherIdentity>());
		}

		public PublisherIdentity GetIdentity()
		{
			// SelectedPublisher is never null. With no selection, this returns an identity built
			// from the placeholder defaults; PublisherIdentity.Empty comes back only when the
			// selected item's validation has failed.
			if (SelectedPublisher is PublisherViewModel pvm &&
				pvm.TryCreateIdentity(out var publisher))
			{
				return publisher;
			}

			return PublisherIdentity.Empty;
		}

		public void SetFromIdentity(PublisherIdentity publisher)
		{
			int index = -1;
			int i = 0;
			// Compares with the identity each model was loaded from, so models added with the
			// button, which keep Empty, match only an Empty argument. With duplicates the last
			// match wins, and with no match the selection stays as it was.
			foreach (var model in _publishers)
			{
				if (model.Identity == publisher)
					index = i;
				i++;
			}

			if (index >= 0)
				_publishersList.SelectedIndex = index;
		}

		void OnAddItem(object sender, EventArgs e)
		{
			_publishers.Add(new PublisherViewModel());
		}

		void OnRemoveItem(object sender, EventArgs e)
		{
			// Does nothing when nothing is selected.
			if (_publishersList.SelectedIndex >= 0)
				_publishers.RemoveAt(_publishersList.SelectedIndex);
		}

		void OnSelectedPublisherChanged(object sender, EventArgs e)
		{
			OnPropertyChanged(nameof(SelectedPublisher));
		}

		#endregion
	}
}
