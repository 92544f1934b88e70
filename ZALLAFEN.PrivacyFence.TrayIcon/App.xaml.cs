using System.Windows;

namespace ZALLAFEN.PrivacyFence.TrayIcon
{
    /// <summary>
    /// Makes the main window without showing it: the window shows itself while requests are
    /// pending, hides when the last is answered, and is never closed.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            MainWindow = new MainWindow();
        }
    }
}
