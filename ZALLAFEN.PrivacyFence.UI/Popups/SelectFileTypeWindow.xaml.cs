/*
 * Shows a WPF dialog where the user picks file types from the scanner's list, filtered by a search
 * string and sorted by description. The constructor clears and enables every scanner type, then
 * hooks each type's IsSelected changes so SelectedFileTypes stays in step. Types already on
 * protected tiles are then made non-selectable before being marked selected, so the handler skips
 * them and they never enter SelectedFileTypes. Accept closes with a true result and is offered
 * only while at least one type is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;

using ZALLAFEN.PrivacyFence.UI.ViewModels;
using ZALLAFEN.PrivacyFence.UI.Models;
using ZALLAFEN.PrivacyFence.Models;

namespace ZALLAFEN.PrivacyFence.UI.Popups {
	/// <summary>
	/// Interaction logic for SelectFileTypeWindow.xaml
	/// </summary>
	public partial class SelectFileTypeWindow : Window, INotifyPropertyChanged {
		bool _AddAssociatedPrograms = true;
		
		

		public SelectFileTypeWindow() {
			InitializeComponent();
			this.AcceptCommand = new DelegateCommand(OnAccept, CanAccept);
			this.CancelCommand = new DelegateCommand(OnCancel, CanCancel);
			foreach (var type in Scanner.FileTypes) {
				PropertyChangedEventHandler propertyChange = null;
				type.IsSelected = false;
				type.IsSelectable = true;
				// The handler is kept in a local so the Closed subscription below can detach this
				// exact delegate.
				type.PropertyChanged += (propertyChange = (s,e) => {
					if (e.PropertyName == "IsSelected") {
						// Non-selectable types are ignored, so toggling a protected type never
						// adds it to or removes it from SelectedFileTypes.
						if (type.IsSelectable) {
							if (type.IsSelected) {
								SelectedFileTypes.Add(type);
							} else {
								SelectedFileTypes.Remove(type);
							}
						}
					}
					AcceptCommand.CanExecute(null);
				});
				// The scanner's file types outlive the dialog, so the handler goes when it closes.
				Closed += (s, e) => type.PropertyChanged -= propertyChange;
			}

			// Runs after the handlers are attached; clearing IsSelectable before setting
			// IsSelected makes the handler ignore the change.
			foreach (var type in (Repository.ProtectedFileTypeTiles.Select(t => t.FileType)).ToList()) {
				type.IsSelectable = false;
				type.IsSelected = true;
			}
			Loaded += new RoutedEventHandler(SelectFileTypeWindow_Loaded);
		}

		private void SelectFileTypeWindow_Loaded(object sender, RoutedEventArgs e) {
			// Bindings resolve against the window only once it has loaded, and focus then goes to
			// the search box.
			DataContext = this;
			SearchTextBox.Focus();
		}

		#region "Commands"
		public ICommand AcceptCommand { get; private set; }
		void OnAccept(object param) {
			DialogResult = true;
		}
		/// <summary>
		/// Accept stays unavailable until SelectedFileTypes holds at least one type.
		/// </summary>
		bool CanAccept(object param) {
			if (SelectedFileTypes.Any()) {
				return true;
			} else {
				return false;
			}
		}
		public ICommand CancelCommand { get; private set; }
		void OnCancel(object param) {
			DialogResult = false;
		}
		bool CanCancel(object param) {
			return true;
		}
		#endregion

		#region "Source Properties"
		public ZALLAFEN.PrivacyFence.UI.Models.SettingsRepository Repository {
			get {
				return ((App)App.Current).Repository;
			}
		}
		public Scanner Scanner {
			get {
				return ((App)App.Current).Scanner;
			}
		}
		public bool AddAssociatedPrograms {
			get {
				return _AddAssociatedPrograms;
			}
			set {
				if (_AddAssociatedPrograms != value) {
					_AddAssociatedPrograms = value;
					RaisePropertyChanged("AddAssociatedPrograms");
				}
			}
		}
		#endregion

		#region "CollectionView Properties"
		string _SearchString;
		public string SearchString {
			get {
				return _SearchString;
			}
			set {
				if (_SearchString != value) {
					_SearchString = value;
					RaisePropertyChanged("SearchString");
					// Refresh re-runs FileTypeSearchFilter over every scanner type, so the list
					// follows each change to the search text.
					FileTypesView.Refresh();
				}
			}
		}
		bool FileTypeSearchFilter(object obj) {
			var ft = obj as FileType;
			// A type with the ".*" extension is hidden whatever the search, including when the
			// search is empty.
			if (ft.FileExtensions.Where(ext => ext.Extension == ".*").Any()) {
				return false;
			}
			if (string.IsNullOrEmpty(SearchString)) {
				return true;
			}
			if (ft != null) {
				// The search matches case-insensitively as a substring of description, name or any
				// extension; for example "jp" matches ".jpg".
				if (ft.Description.IndexOf(SearchString, StringComparison.CurrentCultureIgnoreCase) != -1) {
					return true;
				}
				if (ft.Name.IndexOf(SearchString, StringComparison.CurrentCultureIgnoreCase) != -1) {
					return true;
				}
				if (ft.FileExtensions.Where(ext => ext.Extension.IndexOf(SearchString, StringComparison.CurrentCultureIgnoreCase) != -1).Any()) {
					return true;
				}
			}
			return false;
		}
		bool _SelectAll;
		public bool SelectAll {
			get {
				return _SelectAll;
			}
			set {
				if (_SelectAll != value) {
					_SelectAll = value;
					RaisePropertyChanged("SelectAll");
					// Only types passing the current filter are changed, so with "jp" typed,
					// ticking Select All selects just the visible matches; protected types keep
					// their state.
					foreach (FileType ft in FileTypesView) {
						if (ft.IsSelectable) {
							ft.IsSelected = value;
						}
					}
				}
			}
		}
		ListCollectionView _FileTypesView;
		public ListCollectionView FileTypesView {
			get {
				if (_FileTypesView == null) {
					// Built lazily over the scanner's collection, sorted ascending by Description,
					// with FileTypeSearchFilter deciding which types show.
					_FileTypesView = new ListCollectionView(Scanner.FileTypes);
					_FileTypesView.SortDescriptions.Add(new SortDescription() { PropertyName = "Description", Direction = ListSortDirection.Ascending });
					_FileTypesView.Filter = FileTypeSearchFilter;
				}
				return _FileTypesView;
			}
		}
		ObservableCollection<FileType> _SelectedFileTypes;
		public ObservableCollection<FileType> SelectedFileTypes {
			get {
				if (_SelectedFileTypes == null) {
					_SelectedFileTypes = new ObservableCollection<FileType>();
					
				}
				return _SelectedFileTypes;
			}
		}
		#endregion

		#region "INotifyPropertyChanged"
		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void RaisePropertyChanged(string propertyName) {
			System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
			if (propertyChanged != null) {
				// An exception thrown by any subscriber is caught and dropped, so it never
				// propagates out of a property setter.
				try {
					// Raise the PropertyChanged event, passing the name of the property whose value has changed.
					propertyChanged(this, new PropertyChangedEventArgs(propertyName));
				} catch (Exception) {
				}
			}
		}
		/// <summary>
		/// Calls to this method are left out of builds without the DEBUG symbol.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG"), System.Diagnostics.DebuggerStepThrough]
		public void VerifyPropertyName(string propertyName) {
			// Verify that the property name matches a real, public, instance property on this object.
			if (this.GetType().GetProperty(propertyName) == null) {
				throw new ArgumentException("Property not found", propertyName);
			}
		}

		#endregion
		
	}
}
