/*
 * Commands of the settings window. Each one either opens a modal dialog owned by this window or
 * works on the App's shared SettingsRepository. Whether Remove and Save are enabled is asked again
 * through CommandManager.RequerySuggested, so it follows the tiles' check state and the
 * repository's flags.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ZALLAFEN.PrivacyFence.UI.Models;
using ZALLAFEN.PrivacyFence.UI.Popups;
using ZALLAFEN.PrivacyFence.UI.ViewModels;

namespace ZALLAFEN.PrivacyFence.UI
{
    /// <summary>
    /// The protected file types and the trusted programs as tiles, the two switches, and the
    /// commands that open the dialogs and save.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            AddFileTypesCommand = new DelegateCommand(OnAddFileTypes, CanAlways);
            AddProgramsCommand = new DelegateCommand(OnAddPrograms, CanAlways);
            RemoveCommand = new DelegateCommand(OnRemove, CanRemove);
            BlockedApplicationsCommand = new DelegateCommand(param => ShowOwned(new BlockedApplicationsWindow()), CanAlways);
            ActivityLogCommand = new DelegateCommand(param => ShowOwned(new ActivityLogWindow()), CanAlways);
            AboutCommand = new DelegateCommand(param => ShowOwned(new AboutWindow()), CanAlways);
            SaveCommand = new DelegateCommand(OnSave, CanSave);

            Loaded += MainWindow_Loaded;
        }

        /// <summary>
        /// Set on Loaded, after the constructor has assigned every command, because the command
        /// properties raise no change notification.
        /// </summary>
        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            DataContext = this;
        }

        public SettingsRepository Repository
        {
            // Every read goes to the App's one repository, which OnStartup creates and loads
            // before this window is made.
            get { return ((App)Application.Current).Repository; }
        }

        public ICommand AddFileTypesCommand { get; private set; }
        public ICommand AddProgramsCommand { get; private set; }
        public ICommand RemoveCommand { get; private set; }
        public ICommand BlockedApplicationsCommand { get; private set; }
        public ICommand ActivityLogCommand { get; private set; }
        public ICommand AboutCommand { get; private set; }
        public ICommand SaveCommand { get; private set; }

        /// <summary>
        /// The owner is set before ShowDialog, which blocks until the dialog closes and returns its
        /// DialogResult.
        /// </summary>
        private bool? ShowOwned(Window window)
        {
            window.Owner = this;
            return window.ShowDialog();
        }

        private bool CanAlways(object param)
        {
            return true;
        }

        private void OnAddFileTypes(object param)
        {
            var window = new SelectFileTypeWindow();
            // ShowDialog returns bool?, so comparing with true treats both false and null as a
            // cancel.
            if (ShowOwned(window) == true)
            {
                foreach (var type in window.SelectedFileTypes.ToList())
                    Repository.AddProtectedFileType(type, window.AddAssociatedPrograms);
            }
        }

        private void OnAddPrograms(object param)
        {
            var window = new SelectApplicationWindow();
            if (ShowOwned(window) == true)
            {
                foreach (var program in window.SelectedPrograms.ToList())
                    Repository.AddTrustedApplication(program, window.AddAssociatedFileTypes);
            }
        }

        private void OnRemove(object param)
        {
            // ToList takes a snapshot of the checked tiles first, so the loop does not enumerate a
            // collection that the removals may change.
            foreach (var tile in Repository.ProtectedFileTypeTiles.Where(t => t.IsChecked).ToList())
                Repository.RemoveProtectedFileType(tile);

            foreach (var tile in Repository.TrustedApplicationTiles.Where(t => t.IsChecked).ToList())
                Repository.RemoveTrustedApplication(tile);
        }

        private bool CanRemove(object param)
        {
            // Remove is enabled when at least one tile in either list is checked. For example, one
            // checked program and no checked file types gives true.
            return Repository.ProtectedFileTypeTiles.Any(t => t.IsChecked) || Repository.TrustedApplicationTiles.Any(t => t.IsChecked);
        }

        private void OnSave(object param)
        {
            // The worker ends without user input, so the commands are asked again when it is done.
            Repository.Save(CommandManager.InvalidateRequerySuggested);
        }

        private bool CanSave(object param)
        {
            // Save stays disabled while a save is running, so a second click cannot start another
            // save before the first one ends.
            return Repository.HasChanges && !Repository.IsSaving;
        }
    }
}
