/*
 * A WPF dialog that lets the user choose which programs may open one protected file type. The
 * constructor makes every program linked to the tile's file type selectable and preselects those
 * already wrapped by a trusted application tile. It then watches each program for selection
 * changes, and any change sets IsModified, which is the only condition CanAccept checks. Accept
 * writes every program's current selection back to the settings repository and closes with a true
 * result. The window is its own data context, set once it has loaded, so XAML bindings reach its
 * commands and sorted views.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Input;
using ZALLAFEN.PrivacyFence.Models;
using ZALLAFEN.PrivacyFence.UI.Models;
using ZALLAFEN.PrivacyFence.UI.ViewModels;

namespace ZALLAFEN.PrivacyFence.UI.Popups
{
    /// <summary>
    /// Interaction logic for ProtectedFileTypeDetailWindow.xaml
    /// </summary>
    public partial class ProtectedFileTypeDetailWindow : System.Windows.Window, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Becomes true on the first selection change and is never cleared here, so Accept stays
        /// disabled until the user changes something.
        /// </summary>
        private bool _IsModified;
        private FileTypeTile _FileTypeTile;
        private bool _SelectAll;
        /// <summary>
        /// Both views are created on first read by their properties and then reused.
        /// </summary>
        private ListCollectionView _ExtensionsView;
        private ListCollectionView _ProgramsView;
        #region INotifyPropertyChanged Implementation
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            // Copying the delegate to a local means a subscriber leaving between the null check
            // and the call cannot cause a null invocation.
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                // Any exception thrown by a listener is swallowed, so a failing binding cannot
                // break the property setter that raised the event.
                try
                {
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }
                catch (Exception)
                {

                }
            }
        }
        /// <summary>
        /// Calls to this method are removed from non-DEBUG builds, so the reflection lookup costs
        /// nothing in release.
        /// </summary>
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
        public ProtectedFileTypeDetailWindow(FileTypeTile tile)
        {
            this.InitializeComponent();

            // The commands exist before any program handler is attached, because
            // Program_PropertyChanged uses AcceptCommand.
            AcceptCommand = new DelegateCommand(this.OnAccept, this.CanAccept);
            CancelCommand = new DelegateCommand(OnCancel, CanCancel);

            FileTypeTile = tile;
            foreach (Program program in FileTypeTile.FileType.Programs)
            {
                program.IsSelectable = true;
                // A program is preselected when some trusted application tile holds this same
                // Program by == comparison, not when one merely has a matching name.
                if (Repository.TrustedApplicationTiles.Where((app) => app.Program == program).Any())
                {
                    program.IsSelected = true;
                }
                else
                {
                    program.IsSelected = false;
                }
                // Subscribing only after IsSelected has been set means the initial preselection
                // does not mark the dialog as modified.
                program.PropertyChanged += new PropertyChangedEventHandler(Program_PropertyChanged);
                // The programs outlive the dialog, so the handler goes when it closes.
                Closed += (s, e) => program.PropertyChanged -= Program_PropertyChanged;
            }
            Loaded += this.ProtectedFileTypeDetailWindow_Loaded;
        }

        void ProtectedFileTypeDetailWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = this;
        }
        void Program_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only selection changes count as edits; other property notifications from a program
            // are ignored.
            if (e.PropertyName == "IsSelected")
            {
                IsModified = true;
                AcceptCommand.CanExecute(null);
            }
        }
        public bool IsModified
        {
            get
            {
                return _IsModified;
            }

            set
            {
                // The equality guard raises PropertyChanged only on a real change, so repeated
                // sets do not notify bindings again.
                if (_IsModified != value)
                {
                    _IsModified = value;
                    RaisePropertyChanged("IsModified");
                }

            }
        }
        public FileTypeTile FileTypeTile
        {
            get
            {
                return _FileTypeTile;
            }

            set
            {
                if (_FileTypeTile != value)
                {
                    _FileTypeTile = value;
                    RaisePropertyChanged("FileTypeTile");
                }

            }
        }
        public ICommand AcceptCommand { get; private set; }
        /// <summary>
        /// Every program is written back, not only the ones the user touched. For example, if A is
        /// checked and B is unchecked, the file type is added to A's allowed types and removed from
        /// B's.
        /// </summary>
        private void OnAccept(object param)
        {
            //update program association
            foreach (Program program in FileTypeTile.FileType.Programs)
            {
                if (program.IsSelected)
                {
                    Repository.AddAllowedFileTypeToTrustedApplication(program, FileTypeTile.FileType);
                }
                else
                {
                    Repository.RemoveAllowedFileTypeFromTrustedApplication(program, FileTypeTile.FileType);
                }
            }
            // Setting DialogResult closes a window opened with ShowDialog and hands true back to
            // the caller.
            this.DialogResult = true;
        }
        private bool CanAccept(object param)
        {
            return IsModified;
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
        /// <summary>
        /// Resolved from the application object on each read, so this relies on App.Current being
        /// the App type.
        /// </summary>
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

        /// <summary>
        /// Setting this true or false checks or unchecks every selectable program in the view. All
        /// of them were made selectable in the constructor, so unchecking also clears the
        /// preselected trusted programs. Each change passes through Program_PropertyChanged and
        /// sets IsModified.
        /// </summary>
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
                    // Enumerating ProgramsView creates the view if the XAML has not read it yet.
                    foreach (Program p in ProgramsView)
                    {
                        if (p.IsSelectable)
                            p.IsSelected = value;
                    }
                }
            }
        }
        public ListCollectionView ExtensionsView
        {
            get
            {
                if (_ExtensionsView == null)
                {
                    _ExtensionsView = new ListCollectionView(FileTypeTile.FileType.FileExtensions);
                    // Extensions are listed alphabetically by their Extension property.
                    _ExtensionsView.SortDescriptions.Add(new SortDescription
                    {
                        PropertyName = "Extension",
                        Direction = ListSortDirection.Ascending
                    });
                }
                return _ExtensionsView;
            }
        }
        public ListCollectionView ProgramsView
        {
            get
            {
                if (_ProgramsView == null)
                {
                    _ProgramsView = new ListCollectionView(FileTypeTile.FileType.Programs);
                    // Programs are listed alphabetically by DisplayName, the same order SelectAll
                    // walks.
                    _ProgramsView.SortDescriptions.Add(new SortDescription
                    {
                        PropertyName = "DisplayName",
                        Direction = ListSortDirection.Ascending
                    });
                }
                return _ProgramsView;
            }
        }
    }
}
