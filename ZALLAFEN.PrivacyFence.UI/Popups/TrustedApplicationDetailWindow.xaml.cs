/*
 * Builds a modal editor for which file types one trusted program may open. The constructor merges
 * the program's file types with those already allowed and checks the allowed ones. It then watches
 * each type for IsSelected changes, which set IsModified and so enable OK. SelectAll checks or
 * unchecks every type through the sorted view. OK writes every type to the shared repository,
 * adding or removing it by its box, and closes the dialog with a true result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using ZALLAFEN.PrivacyFence.Models;
using ZALLAFEN.PrivacyFence.UI.Models;
using ZALLAFEN.PrivacyFence.UI.ViewModels;

namespace ZALLAFEN.PrivacyFence.UI.Popups
{
    /// <summary>
    /// The file types of one trusted program and those already allowed for it, each checked when
    /// allowed. OK allows the checked ones and removes the others.
    /// </summary>
    public partial class TrustedApplicationDetailWindow : Window, INotifyPropertyChanged
    {
        private bool _IsModified;
        private bool _SelectAll;
        private ListCollectionView _FileTypesView;

        public TrustedApplicationDetailWindow(ApplicationTile tile)
        {
            InitializeComponent();

            // The commands exist before Loaded sets DataContext, so the bindings find them there.
            AcceptCommand = new DelegateCommand(OnAccept, CanAccept);
            CancelCommand = new DelegateCommand(OnCancel, CanCancel);

            ApplicationTile = tile;
            var allowedTypes = tile.AllowedFileTypes.Select(t => t.FileType).ToList();
            // Union drops duplicates by FileType's own equality. Example: program types doc and
            // docx, with doc and jpg allowed, give doc, docx and jpg, of which doc and jpg start
            // checked.
            FileTypes = tile.Program.FileTypes.Union(allowedTypes).ToList();
            foreach (FileType type in FileTypes)
            {
                type.IsSelectable = true;
                type.IsSelected = allowedTypes.Contains(type);
                // Attached after IsSelected is set, so opening the dialog is no modification.
                type.PropertyChanged += FileType_PropertyChanged;
                // The file types outlive the dialog, so the handler goes when it closes.
                Closed += (s, e) => type.PropertyChanged -= FileType_PropertyChanged;
            }
            Loaded += TrustedApplicationDetailWindow_Loaded;
        }

        void TrustedApplicationDetailWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Bindings to this window resolve only from here on, after the constructor has set
            // every property.
            DataContext = this;
        }

        /// <summary>
        /// Any IsSelected change counts and nothing resets IsModified, so unchecking a box and
        /// checking it again still enables OK.
        /// </summary>
        void FileType_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
                IsModified = true;
        }

        public ApplicationTile ApplicationTile { get; private set; }

        public List<FileType> FileTypes { get; private set; }

        public SettingsRepository Repository
        {
            get { return ((App)Application.Current).Repository; }
        }

        public bool IsModified
        {
            get
            {
                return _IsModified;
            }
            set
            {
                if (_IsModified != value)
                {
                    _IsModified = value;
                    RaisePropertyChanged("IsModified");
                }
            }
        }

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
                    // Each item change goes through FileType_PropertyChanged, so this also sets
                    // IsModified; when SelectAll already has the value, the items are left as they
                    // are.
                    foreach (FileType type in FileTypesView)
                        type.IsSelected = value;
                }
            }
        }

        public ListCollectionView FileTypesView
        {
            get
            {
                // Made once over the same list, so the checks shown in the view are those in
                // FileTypes, sorted by Description.
                if (_FileTypesView == null)
                {
                    _FileTypesView = new ListCollectionView(FileTypes);
                    _FileTypesView.SortDescriptions.Add(new SortDescription
                    {
                        PropertyName = "Description",
                        Direction = ListSortDirection.Ascending
                    });
                }
                return _FileTypesView;
            }
        }

        public ICommand AcceptCommand { get; private set; }
        /// <summary>
        /// Every type is written, changed or not, with one repository call per type.
        /// </summary>
        private void OnAccept(object param)
        {
            // The checked types are added first: removing the last allowed type removes the
            // program's tile, which a later addition would make anew.
            foreach (FileType type in FileTypes.OrderBy(t => !t.IsSelected))
            {
                if (type.IsSelected)
                    Repository.AddAllowedFileTypeToTrustedApplication(ApplicationTile.Program, type);
                else
                    Repository.RemoveAllowedFileTypeFromTrustedApplication(ApplicationTile.Program, type);
            }
            // Setting DialogResult closes a window shown with ShowDialog and hands this result
            // back to the caller.
            DialogResult = true;
        }

        private bool CanAccept(object param)
        {
            // OK stays disabled until a box has changed.
            return IsModified;
        }

        public ICommand CancelCommand { get; private set; }
        private void OnCancel(object param)
        {
            DialogResult = false;
        }

        private bool CanCancel(object param)
        {
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            // The handler is copied first, so an unsubscribe between the null check and the call
            // cannot leave it null.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
