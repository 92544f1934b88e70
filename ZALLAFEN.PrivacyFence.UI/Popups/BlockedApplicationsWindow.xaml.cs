/*
 * A dialog that lists each blocked (program, extension) pair from the settings repository as a
 * row, with every row selected at first. Changing any row marks the window modified, which is the
 * only condition that enables Accept. On Accept, each pair whose row was cleared is removed from
 * the repository, while selected rows are left alone. The row list is built once on first read, so
 * repository changes made while the window is open are not reflected. Repository and Scanner are
 * fetched from the running App on every access.
 */
using ZALLAFEN.PrivacyFence.Models;
using ZALLAFEN.PrivacyFence.UI.Controls;
using ZALLAFEN.PrivacyFence.UI.Models;
using ZALLAFEN.PrivacyFence.UI.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace ZALLAFEN.PrivacyFence.UI.Popups
{
    public partial class BlockedApplicationsWindow : Window, INotifyPropertyChanged
    {
        #region Private Fields
        /// <summary>
        /// Built lazily by the BlockedApplications getter, and the same list is then used by
        /// OnAccept.
        /// </summary>
        private List<BlockedApplication> _BlockedApplications;
        private bool _IsModified;
        #endregion

        #region Init
        public BlockedApplicationsWindow()
        {
            InitializeComponent();
            AcceptCommand = new DelegateCommand(OnAccept, CanAccept);
            CancelCommand = new DelegateCommand(OnCancel, CanCancel);

            Loaded += BlockedApplicationsWindow_Loaded;
        }

        void BlockedApplicationsWindow_Loaded(object sender, RoutedEventArgs e)
        {
            DataContext = this;
        } 
        #endregion

        #region Public Properties
        public List<BlockedApplication> BlockedApplications
        {
            get
            {
                if (_BlockedApplications == null)
                {
                    _BlockedApplications = new List<BlockedApplication>();
                    // Only tiles with at least one blocked extension contribute. A tile blocking
                    // two extensions, such as .doc and .pdf, yields two rows that share the same
                    // Program.
                    foreach (var tile in 
                             Repository.TrustedApplicationTiles
                                 .Where(t => t.BlockedFileExtensions.Any()))
                    {
                        foreach (var extension in tile.BlockedFileExtensions)
                        {
                            var app = new BlockedApplication
                            {
                                IsSelected = true,
                                Program = tile.Program,
                                Extension = extension
                            };
                            // Any property change on a row sets IsModified, including re-selecting
                            // a row. Nothing sets it back to false, so clearing and then
                            // re-checking a row still leaves Accept enabled with nothing to
                            // remove.
                            app.PropertyChanged += (s, e) => IsModified = true;

                            _BlockedApplications.Add(app);
                        }
                    }
                }
                return _BlockedApplications;
            }
        }
        #endregion

        #region Commands
        public ICommand AcceptCommand { get; private set; }
        private void OnAccept(object param)
        {
            // Only cleared rows are acted on; for example, with three rows and one cleared,
            // exactly one removal call is made.
            foreach (var blockedApp in
                     BlockedApplications
                     .Where(a => !a.IsSelected))
            {
                Repository.RemoveBlockedFileExtensionFromApplication(blockedApp.Program, blockedApp.Extension);
            }
            DialogResult = true;
        }
        private bool CanAccept(object param)
        {
            // Accept stays disabled until some row has raised a property change.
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
        #endregion

        #region Properties
        /// <summary>
        /// Each access casts Application.Current to App, which throws InvalidCastException under
        /// any other Application type.
        /// </summary>
        public SettingsRepository Repository
        {
            get { return ((App)Application.Current).Repository; }
        }
        public Scanner Scanner 
        {
            get { return ((App)Application.Current).Scanner; }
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
                    AcceptCommand.CanExecute(null);
                }
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// One row of the dialog: a single Program paired with one of its blocked extensions.
        /// IsSelected raises its notification only on a real change, and the handler attached when
        /// the rows are built turns that into the window's IsModified flag.
        /// </summary>
        public class BlockedApplication : NotifyPropertyChangedBase
        {
            private bool _IsSelected;

            public FileExtension Extension { get; set; }
            public Program Program { get; set; }

            public bool IsSelected
            {
                get { return _IsSelected; }
                set
                {
                    if (_IsSelected != value)
                    {
                        _IsSelected = value;
                        RaisePropertyChanged("IsSelected");
                    }
                }
            }
        }
        #endregion

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            // Copying the delegate first means an unsubscribe between the null check and the call
            // cannot leave a null to invoke.
            var handler = PropertyChanged;
            if (handler != null)
            {
                // Exceptions thrown by subscribers are caught and dropped, so setting IsModified
                // never throws because of a handler.
                try
                {
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }
                catch (System.Exception)
                {
                }
            }
        }

        /// <summary>
        /// Calls to this method are left out of builds that do not define DEBUG.
        /// </summary>
        [Conditional("DEBUG"), DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real,
            // public, instance property on this object.
            if (GetType().GetProperty(propertyName) == null)
            {
                throw new System.ArgumentException("Property not found", propertyName);
            }
        }        
    }
}
