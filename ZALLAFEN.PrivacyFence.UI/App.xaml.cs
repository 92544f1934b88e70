using System.Windows;
using System.Windows.Threading;
using ZALLAFEN.PrivacyFence.Models;
using ZALLAFEN.PrivacyFence.UI.Models;

namespace ZALLAFEN.PrivacyFence.UI
{
    /// <summary>
    /// Scans the registry once and loads the settings before the main window opens.
    /// </summary>
    public partial class App : Application
    {
        public string Name
        {
            get { return "Privacy Fence"; }
        }

        public Scanner Scanner { get; private set; }

        public SettingsRepository Repository { get; private set; }

        /// <summary>
        /// The dispatcher of the UI thread, to which the repository posts the merge of rules that
        /// another process writes.
        /// </summary>
        public Dispatcher UIDispatcher
        {
            get { return Dispatcher; }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            Scanner = new Scanner();
            Scanner.ScanRegistry();

            // Opening the settings database creates its folder, which the repository's file
            // watcher needs.
            new Configuration().Dispose();
            Repository = new SettingsRepository();
            Repository.Load();

            new MainWindow().Show();
        }
    }
}
