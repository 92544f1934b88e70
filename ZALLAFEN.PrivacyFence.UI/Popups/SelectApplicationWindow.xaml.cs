/*
 * A WPF dialog for picking programs from the scanner's list to add as trusted applications. The
 * constructor clears every scanned program's selection, makes it selectable and attaches a handler
 * that mirrors its selection into SelectedPrograms. Programs already wrapped by trusted
 * application tiles are then locked as selected and unselectable, so they do not count as new
 * picks. Accept is enabled only while SelectedPrograms has items, and it just closes with a true
 * result. A search string filters the sorted program view by display name or file name.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using ZALLAFEN.PrivacyFence.Models;
using ZALLAFEN.PrivacyFence.UI.Models;
using ZALLAFEN.PrivacyFence.UI.ViewModels;

namespace ZALLAFEN.PrivacyFence.UI.Popups
{
    /// <summary>
    /// Interaction logic for SelectApplicationWindow.xaml
    /// </summary>
    public partial class SelectApplicationWindow : System.Windows.Window, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Defaults to true. This window only stores the value and raises change notification;
        /// nothing here acts on it.
        /// </summary>
        private bool _AddAssociatedFileTypes = true;
        #region INotifyPropertyChanged Implementation
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                try
                {
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }
                catch (Exception)
                {

                }
            }
        }
        [System.Diagnostics.Conditional("DEBUG")]
        [System.Diagnostics.DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real,  
            // public, instance property on this object.
            if (GetType().GetProperty(propertyName) == null)
            {
                throw new ArgumentException("Property not found", propertyName);
            }
        }
        #endregion
        public SelectApplicationWindow()
        {
            this.InitializeComponent();

            AcceptCommand = new DelegateCommand(this.OnAccept, this.CanAccept);
            CancelCommand = new DelegateCommand(OnCancel, CanCancel);

            foreach (Program program in Scanner.Programs)
            {
                // The handler is held in a local so the exact delegate instance can be removed on
                // Closed; a second lambda would be a different delegate and would not unsubscribe.
                PropertyChangedEventHandler propertyChange = null;
                // This runs before the handler is attached, so clearing a selection left over from
                // earlier use does not touch SelectedPrograms.
                program.IsSelected = false;
                program.IsSelectable = true;
                program.PropertyChanged += (propertyChange = (s, e) =>
                {
                    if (e.PropertyName == "IsSelected")
                    {
                        // Programs locked as already trusted are never added to or removed from
                        // SelectedPrograms.
                        if (program.IsSelectable)
                        {
                            if (program.IsSelected)
                            {
                                SelectedPrograms.Add(program);
                            }
                            else
                            {
                                SelectedPrograms.Remove(program);
                            }
                        }
                    }
                    // This runs for any property change on the program, not only IsSelected.
                    AcceptCommand.CanExecute(null);
                });
                // The scanner's programs outlive the dialog, so the handler goes when it closes.
                Closed += (s, e) => program.PropertyChanged -= propertyChange;
            }
            // This runs after the handlers are attached. IsSelectable is set to false before
            // IsSelected is set to true, so the handler sees an unselectable program and leaves
            // SelectedPrograms unchanged.
            foreach (Program program in Repository.TrustedApplicationTiles.Select((app) => app.Program).ToList())
            {
                program.IsSelectable = false;
                program.IsSelected = true;
            }
            Loaded += this.SelectApplicationWindow_Loaded;
        }

        void SelectApplicationWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = this;
            // The search box is defined in the XAML and gets focus so the user can start typing a
            // filter right away.
            SearchTextBox.Focus();
        }
        public ICommand AcceptCommand { get; private set; }
        private void OnAccept(object param)
        {
            this.DialogResult = true;
        }
        private bool CanAccept(object param)
        {
            // Accept needs at least one newly picked program; the locked trusted programs do not
            // count.
            if (SelectedPrograms.Any())
            {
                return true;
            }
            return false;
        }
        public ICommand CancelCommand { get; private set; }
        private void OnCancel(object param)
        {
            this.DialogResult = false;
        }
        private bool CanCancel(object param)
        {
            return true;
        }
        public SettingsRepository Repository
        {
            get
            {
                return (App.Current as App).Repository;
            }
        }
        public Scanner Scanner
        {
            get
            {
                return (App.Current as App).Scanner;
            }
        }
        public bool AddAssociatedFileTypes
        {
            get
            {
                return _AddAssociatedFileTypes;
            }

            set
            {
                if (_AddAssociatedFileTypes != value)
                {
                    _AddAssociatedFileTypes = value;
                    RaisePropertyChanged("AddAssociatedFileTypes");
                }
            }
        }
        private string _SearchString;

        public string SearchString
        {
            get
            {
                return _SearchString;
            }

            set
            {
                if (_SearchString != value)
                {
                    _SearchString = value;
                    RaisePropertyChanged("SearchString");
                    // Clearing the filter and then reassigning it makes the view test every item
                    // against the new text. A null or empty search leaves the view unfiltered.
                    ProgramsView.Filter = null;
                    if (!string.IsNullOrEmpty(_SearchString))
                    {
                        ProgramsView.Filter = Programs_FilterFunction;
                    }
                }
            }
        }
        /// <summary>
        /// The match ignores case under the current culture. For example, the search "note" keeps a
        /// program shown as "Notepad" or one whose file name is "notepad.exe". Items that are not
        /// Programs are filtered out.
        /// </summary>
        bool Programs_FilterFunction(object obj)
        {
            if (string.IsNullOrEmpty(SearchString))
            {
                return true;
            }
            Program program = obj as Program;
            if (program != null)
            {
                if (program.DisplayName.IndexOf(SearchString, StringComparison.CurrentCultureIgnoreCase) != -1)
                {
                    return true;
                }
                if (program.FileName.IndexOf(SearchString, StringComparison.CurrentCultureIgnoreCase) != -1)
                {
                    return true;
                }
            }
            return false;
        }
        private ListCollectionView _ProgramsView;

        public ListCollectionView ProgramsView
        {
            get
            {
                if (_ProgramsView == null)
                {
                    // The view is built over the scanner's programs, sorted by DisplayName, and is
                    // the target of the search filter.
                    _ProgramsView = new ListCollectionView(Scanner.Programs);
                    _ProgramsView.SortDescriptions.Add(new SortDescription
                    {
                        PropertyName = "DisplayName",
                        Direction = ListSortDirection.Ascending
                    });
                }
                return _ProgramsView;
            }
        }
        private bool _SelectAll;

        public bool SelectAll
        {
            get
            {
                return _SelectAll;
            }
            set
            {
                if (_SelectAll != value)
                {
                    _SelectAll = value;
                    RaisePropertyChanged("SelectAll");
                    // The loop walks the filtered view, so select all affects only programs that
                    // match the current search, and locked trusted programs are skipped. For
                    // example, after searching "note", only the matching programs are checked, and
                    // each one enters SelectedPrograms through its handler.
                    foreach (Program p in ProgramsView)
                    {
                        if (p.IsSelectable)
                            p.IsSelected = value;
                    }
                }
            }
        }
        /// <summary>
        /// Created on first access, this holds the programs checked in this dialog in the order
        /// they were checked; the caller can read it after a true DialogResult.
        /// </summary>
        private ObservableCollection<Program> _SelectedPrograms;

        public ObservableCollection<Program> SelectedPrograms
        {
            get
            {
                if (_SelectedPrograms == null)
                {
                    _SelectedPrograms = new ObservableCollection<Program>();
                }
                return _SelectedPrograms;
            }
        }
    }
}
