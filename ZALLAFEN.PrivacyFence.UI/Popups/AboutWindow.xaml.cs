/*
 * An About dialog that binds to its own properties. It shows a version string and the running
 * App's name, both computed on every read, and it raises no change notifications for them.
 * Clicking a text block opens the vendor web page, and Cancel closes the window.
 */
using ZALLAFEN.PrivacyFence.UI.ViewModels;
using ZALLAFEN.PrivacyFence.Util;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

namespace ZALLAFEN.PrivacyFence.UI.Popups
{
    public partial class AboutWindow : Window, INotifyPropertyChanged
    {
        #region Private Fields
        private string _ApplicationName;
        #endregion

        #region Init
        public AboutWindow()
        {
            InitializeComponent();
            // Binding to itself lets the XAML reach VersionText and ApplicationName without a
            // separate view model.
            DataContext = this;
        }
        #endregion

        #region Event Handlers
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Process.Start with a web address hands it to the shell, which opens the system's
            // default browser.
            Process.Start("http://www.vendor.example");
        }
        #endregion

        #region Public Properties
        public string VersionText
        {
            get { return string.Format("Version {0}", PrivacyFenceInfo.Version); }
        }
        public string ApplicationName
        {
            // The cast throws InvalidCastException if Application.Current is not this program's
            // App class.
            get { return ((App)Application.Current).Name; }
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
                // Any exception thrown by a subscriber is caught and dropped, so raising the event
                // never throws to the caller.
                try
                {
                    handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
                }
                catch (System.Exception)
                {
                }
            }
        }

        /// <summary>
        /// Calls to this method are left out of builds that do not define DEBUG, so the check only
        /// runs in debug builds.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG"), System.Diagnostics.DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real,
            // public, instance property on this object.
            if (this.GetType().GetProperty(propertyName) == null)
            {
                throw new System.ArgumentException("Property not found", propertyName);
            }
        }
    }
}
