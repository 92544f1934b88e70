/*
 * A modal dialog listing completed conversations from the SQLite conversation database, newest
 * first. ConversationsView is built on first access and cached, so the database is queried once
 * for the window's display. DataContext is assigned in the Loaded handler, so bindings resolve
 * only after the window has loaded. Accept and Cancel set DialogResult, which closes the dialog
 * and becomes the return value of ShowDialog.
 */
using ZALLAFEN.PrivacyFence.Models;
using ZALLAFEN.PrivacyFence.UI.ViewModels;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace ZALLAFEN.PrivacyFence.UI.Popups
{
    public partial class ActivityLogWindow : Window, INotifyPropertyChanged
    {
        #region Private Fields
        /// <summary>
        /// Cached sorted view; null until ConversationsView is first read.
        /// </summary>
        private ListCollectionView _ConversationsView; 
        #endregion

        #region Init
        public ActivityLogWindow()
        {
            InitializeComponent();
            AcceptCommand = new DelegateCommand(OnAccept, CanAccept);
            CancelCommand = new DelegateCommand(OnCancel, CanCancel);

            Loaded += ActivityLogWindow_Loaded;
        }

        void ActivityLogWindow_Loaded(object sender, RoutedEventArgs e)
        {
            DataContext = this;
        } 
        #endregion

        #region Public Properties
        /// <summary>
        /// Each read opens a new database, runs the query and disposes the connection. The List it
        /// returns is already in memory and stays usable after disposal, but repeated reads repeat
        /// the query.
        /// </summary>
        public List<ConversationItem> Conversations
        {
            get
            {
                using (var db = new SQLiteConversationDatabase())
                {
                    return db.GetAllCompletedConversations();
                }
            }
        }

        public ListCollectionView ConversationsView
        {
            get
            {
                if (_ConversationsView == null)
                {
                    // Reading Conversations here triggers the single query whose results back the
                    // cached view.
                    _ConversationsView = new ListCollectionView(Conversations);
                    // Sorting descending by TimeStamp puts the latest item first; entries at 10:00
                    // and 11:00 are shown as 11:00, then 10:00.
                    _ConversationsView.SortDescriptions.Add(new SortDescription
                    {
                        PropertyName = "TimeStamp",
                        Direction = ListSortDirection.Descending
                    });
                }
                return _ConversationsView;
            }
        } 
        #endregion

        #region Commands
        public ICommand AcceptCommand { get; private set; }
        private void OnAccept(object param)
        {
            // Setting DialogResult closes the window, and ShowDialog returns true. WPF throws
            // InvalidOperationException if the window was not opened with ShowDialog.
            DialogResult = true;
        }

        private bool CanAccept(object param)
        {
            return true;
        }

        public ICommand CancelCommand { get; private set; }
        private void OnCancel(object param)
        {
            // Closes the window with ShowDialog returning false.
            DialogResult = false;
        }

        private bool CanCancel(object param)
        {
            return true;
        }
        #endregion

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                try
                {
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }
                catch (System.Exception)
                {
                }
            }
        }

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
