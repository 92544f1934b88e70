/*
 * Shows pending file-access conversations from the SQLite conversation database and lets the user
 * trust, allow or block them. ProcessConversations loads pending items, settles signed ones (when
 * configuration trusts signed applications) and "Remote" ones in the database, and adds the rest
 * to ConversationItemVMs, whose count decides whether the window is visible. The three commands
 * refresh the list, write rules to Configuration, update the database and remove the settled
 * items. A FileSystemWatcher on the database file restarts a one-shot timer, and when it elapses
 * ProcessConversations runs again on the UI thread. Closing is always cancelled, so the window
 * persists and only its Visibility changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

using ZALLAFEN.PrivacyFence.Models;
using ZALLAFEN.PrivacyFence.TrayIcon.ViewModels;
using Dispatcher = System.Windows.Threading.Dispatcher;

namespace ZALLAFEN.PrivacyFence.TrayIcon
{
    public partial class MainWindow : INotifyPropertyChanged
    {
        #region Class constructors and destructors

        public MainWindow()
        {
            // Both handlers are attached before InitializeComponent, so the initial load runs from
            // Initialized rather than from the constructor.
            Initialized += MainWindow_Initialized;
            Closing += MainWindow_Closing;
            InitializeComponent();

            TrustAppCommand = new DelegateCommand(OnTrustApp, CanTrustApp);
            AllowCommand = new DelegateCommand(OnAllow, CanAllow);
            BlockCommand = new DelegateCommand(OnBlock, CanBlock);

            // Watches only the conversation.fdb file in the database directory, and only for
            // last-write changes, so other files and other kinds of change raise nothing.
            _fsWatcher = new FileSystemWatcher(SQLiteConversationDatabase.ConversationDatabasePath, "conversation.fdb") {NotifyFilter = NotifyFilters.LastWrite};
            _fsWatcher.Changed += FSWatcher_FileChanged;

            // AutoReset false makes the timer fire once per Start; 250 ms is the quiet period the
            // file must reach before a reload.
            _fsWatcherUpdateTimer = new System.Timers.Timer(250) { AutoReset = false };
            _fsWatcherUpdateTimer.Elapsed += UpdateWaitTimer_Elapsed;
            // Enabled once the timer that its handler restarts exists.
            _fsWatcher.EnableRaisingEvents = true;

            // With the window as its own DataContext, XAML bindings resolve directly against its
            // commands and collection properties.
            DataContext = this;
        }

        private void MainWindow_Initialized(object sender, EventArgs e)
        {
            ProcessConversations();
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // Closing is cancelled unconditionally, so the window cannot be closed through the
            // normal close path.
            e.Cancel = true;
        }

        #endregion Class constructors and destructors

        #region Properties

        /// <summary>
        /// Created on first access by ConversationItemVMs so that the CollectionChanged handler is
        /// attached exactly once.
        /// </summary>
        private ObservableCollection<ConversationItemViewModel> _ConversationItems;

        public ObservableCollection<ConversationItemViewModel> ConversationItemVMs
        {
            get
            {
                if (null == _ConversationItems)
                {
                    _ConversationItems = new ObservableCollection<ConversationItemViewModel>();
                    _ConversationItems.CollectionChanged += ConversationItems_CollectionChanged;
                }
                return _ConversationItems;
            }
        }

        private ListCollectionView _ConversationItemsView;

        public ListCollectionView ConversationItemsView
        {
            get
            {
                if (null == _ConversationItemsView)
                {
                    // We always get the _ConversationItems collection when we create the ListCollectionView because
                    // the ListCollectionView does not have a parameterless constructor so we must pass in the 
                    // _ConversationItems collection for binding.
                    _ConversationItemsView = new ListCollectionView(ConversationItemVMs);

                    // Set the sorting desription
                    _ConversationItemsView.SortDescriptions.Add(new SortDescription { PropertyName = "TimeStamp", Direction = ListSortDirection.Ascending});
                }
                return _ConversationItemsView;
            }
        }

        private void ConversationItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Runs after every add or remove, so the window appears with the first pending item
            // and hides again once the last one is settled.
            Visibility = ConversationItemVMs.Any() ? Visibility.Visible : Visibility.Hidden;
        }

        private void ProcessConversations()
        {
            // Load from database any pending conversations.
            bool trustSignedApplications = false;
            // The trust setting is read once per call and applied to every pending item in this
            // pass.
            using (Configuration configuration = new Configuration())
            {
                trustSignedApplications = configuration.GetTrustSignedApplications();
            }

            using (SQLiteConversationDatabase database = new SQLiteConversationDatabase())
            {
                List<ConversationItem> items = database.GetAllPendingConversations();
                foreach (ConversationItem item in items)
                {
                    // A signed item is allowed only when configuration trusts signed applications;
                    // it is written back as settled and never reaches the list.
                    if ((true == item.IsSigned) && (trustSignedApplications != false))
                    {
                        item.Status = ConversationItem.Statuses.Allow;
                        item.UserResponse = ConversationItem.UserResponses.Signed;
                        database.UpdatePendingConverstation(item);
                    }
                    else if ("Remote" == item.ProcessName)
                    {
                        item.Status = ConversationItem.Statuses.Block;
                        item.UserResponse = ConversationItem.UserResponses.Once;
                        database.UpdatePendingConverstation(item);
                    }
                    else if (!ConversationItemVMs.Where(c => c.Item.Id == item.Id).Any())
                    {
                        ConversationItemVMs.Add(new ConversationItemViewModel(item));
                    }
                }
            }
        }

        #endregion Properties

        #region ICommand Methods and OnTrustApp 

        public ICommand TrustAppCommand { get; private set; }

        private void OnTrustApp(object param)
        {
            // Any command parameter that is not a conversation view model is ignored.
            if (!(param is ConversationItemViewModel)) return;
            
            // Process current list to be sure we have all conversation items up to date.
            ProcessConversations();
            
            // Trust all conversations with the given process.
            ConversationItemViewModel vm = (ConversationItemViewModel)param;
            // Process names are compared case-insensitively, and the clicked item matches itself.
            // ToList takes a snapshot, so removing items from ConversationItemVMs in the loop
            // below does not disturb the enumeration.
            List<ConversationItemViewModel> itemsToUpdate = ConversationItemVMs.Where(v => string.Compare(v.Item.ProcessName, vm.Item.ProcessName, true) == 0).ToList();

            ConversationItem.Statuses status = ConversationItem.Statuses.Allow;
            ConversationItem.UserResponses response = ConversationItem.UserResponses.Trust;

            using (var configuration = new Configuration())
            {
                // A "*.*" filter allows the program for every file, not just the type in this
                // conversation.
                configuration.AddAllowedProgram(vm.Item.ProcessName, "*.*");
            }

            using (var database = new SQLiteConversationDatabase())
            {
                foreach (ConversationItemViewModel item in itemsToUpdate)
                {
                    item.Item.Status = status;
                    item.Item.UserResponse = response;
                    
                    database.UpdatePendingConverstation(item.Item);
                    // Each removal raises CollectionChanged, so the window hides once the list
                    // becomes empty.
                    ConversationItemVMs.Remove(item);
                }
            }
        }

        /// <summary>
        /// Always true, so the command is never disabled.
        /// </summary>
        private bool CanTrustApp(object param)
        {
            return true;
        }

        #endregion ICommand Methods and OnTrustApp

        #region OnAllow and OnBlock

        public ICommand AllowCommand { get; private set; }
        public ICommand BlockCommand { get; private set; }

        private void UpdateConversationItem(ConversationItemViewModel vm, ConversationItem.Statuses status)
        {
            // Create a list of items to update.
            List<ConversationItemViewModel> items = new List<ConversationItemViewModel>();

            // Process current list to be sure we have all conversation items up to date.
            ProcessConversations();

            // One-off choices are recorded as Once; a remembered choice uses Always whether it
            // allows or blocks.
            ConversationItem.UserResponses response = ConversationItem.UserResponses.Once;

            items.Add(vm);
            // Without RememberChoice, only the clicked item is settled, and no rule is written to
            // configuration.
            if (vm.RememberChoice)
            {
                response = ConversationItem.UserResponses.Always;

                var scanner = new Scanner();
                // The registry scan fills scanner.FileExtensions, which is used below to find
                // every extension sharing this file's type.
                scanner.ScanRegistry();

                 using (var configuration = new Configuration())
                {
                    // Path.GetExtension keeps the leading dot: for "report.txt" it gives ".txt",
                    // so the filter below becomes "*.txt".
                    string extension = Path.GetExtension(vm.Item.FileName);

                    FileExtension fileExtension = scanner.FileExtensions.Where(ext => string.Compare(ext.Extension, extension, true) == 0).FirstOrDefault();
                    if (null != fileExtension)
                    {
                        // When the extension belongs to a known file type, a rule is written for
                        // every extension of that type, not only the one in this conversation.
                        foreach (FileExtension fe in fileExtension.FileType.FileExtensions)
                        {
                            string extensionFilter = string.Format("*{0}", fe.Extension);

                            if (status == ConversationItem.Statuses.Allow)
                            {
                                configuration.AddAllowedProgram(vm.Item.ProcessName, extensionFilter);
                            }
                            else if (status == ConversationItem.Statuses.Block)
                            {
                                configuration.AddBlockedProgram(vm.Item.ProcessName, extensionFilter);
                            }
                        }
                    }
                    else
                    {
                        // An unknown extension gets a rule for itself alone.
                        string extensionFilter = string.Format("*{0}", extension);

                        if (status == ConversationItem.Statuses.Allow)
                        {
                            configuration.AddAllowedProgram(vm.Item.ProcessName, extensionFilter);
                        }
                        else if (status == ConversationItem.Statuses.Block)
                        {
                            configuration.AddBlockedProgram(vm.Item.ProcessName, extensionFilter);
                        }
                    }
                }

                // Add any other items in the list of the same program with the same extension,
                // which the rule now covers.
                IEnumerable<ConversationItemViewModel> others = ConversationItemVMs.Where(v => string.Compare(v.Item.ProcessName, vm.Item.ProcessName, true) == 0 && string.Compare(Path.GetExtension(v.Item.FileName), Path.GetExtension(vm.Item.FileName), true) == 0);
                // AddRange evaluates the query immediately, while the matching items are still in
                // ConversationItemVMs, before the loop below removes them.
                items.AddRange(others);
            }

            using (var database = new SQLiteConversationDatabase())
            {
                foreach (ConversationItemViewModel item in items)
                {
                    // Every collected item gets the same response and status. Any status other
                    // than Allow or Block writes no configuration rule, but it is still stored
                    // here.
                    item.Item.UserResponse = response;
                    item.Item.Status = status;
                    database.UpdatePendingConverstation(item.Item);
                    ConversationItemVMs.Remove(item);
                }
            }
        }

        private void OnAllow(object param)
        {
            // Any parameter that is not a conversation view model leaves the list unchanged.
            if (!(param is ConversationItemViewModel)) return;
            {
                ConversationItemViewModel vm = (ConversationItemViewModel)param;
                UpdateConversationItem(vm, ConversationItem.Statuses.Allow);
            }
        }
        
        private bool CanAllow(object param)
        {
            // Always true, so Allow is never disabled.
            return true;
        }

        private void OnBlock(object param)
        {
            if (!(param is ConversationItemViewModel)) return;
            {
                ConversationItemViewModel vm = (ConversationItemViewModel)param;
                UpdateConversationItem(vm, ConversationItem.Statuses.Block);
            }
        }
        
        private bool CanBlock(object param)
        {
            // Always true, so Block is never disabled.
            return true;
        }

        #endregion OnAllow and OnBlock

        #region FSWatcher and update timer

        private FileSystemWatcher _fsWatcher;
        private System.Timers.Timer _fsWatcherUpdateTimer;

        private void FSWatcher_FileChanged(object sender, FileSystemEventArgs e)
        {
            // Only a path equal to the database file name, compared case-insensitively, triggers a
            // reload. The driver may still be writing, so each change restarts the timer, which
            // reloads once the file has been quiet for its interval.
            if (0 == string.Compare(e.FullPath, SQLiteConversationDatabase.ConversationDatabaseFileName, true))
            {
                // Stopping and then starting restarts the full 250 ms countdown. A burst of writes
                // therefore produces one reload, 250 ms after the last write.
                _fsWatcherUpdateTimer.Stop();
                _fsWatcherUpdateTimer.Start();
            }
        }

        /// <summary>
        /// Elapsed is raised on a thread-pool thread, not the UI thread.
        /// </summary>
        private void UpdateWaitTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Make sure we use the dispatcher since this is not on the main thread.
            Dispatcher.BeginInvoke((Action)(() => ProcessConversations()));
        }

        #endregion FSWatcher and update timer

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            // Take a copy to prevent thread issues
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                try
                {
                    // An exception thrown by any handler is caught and discarded, so raising a
                    // change never throws to the caller.
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Because of the Conditional attribute, calls to this method are removed from builds
        /// without the DEBUG symbol. In builds with DEBUG, it throws when the name is not a public
        /// property of the runtime type.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        [System.Diagnostics.Conditional("DEBUG")]
        public void VerifyPropertyName(string propertyName)
        {
            // If you raise PropertyChanged and do not specify a property name,
            // all properties on the object are considered to be changed by the binding system.
            if (null == GetType().GetProperty(propertyName))
                throw new ArgumentException("Property not found", propertyName);
        }

        #endregion
    }
}
