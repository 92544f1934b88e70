/*
 * Wraps a Program as a selectable tile whose label and tooltip come from the program's display
 * name and file name. It also holds two collections for the program: allowed file-type tiles and
 * blocked extensions. Both are created empty on first read and filled by other code. Clicking the
 * tile opens a modal detail window that receives this same instance, so edits made there act on
 * these collections. IsDeleted and Program raise change notifications only when the assigned value
 * differs from the stored one.
 */
using ZALLAFEN.PrivacyFence.Models;
using ZALLAFEN.PrivacyFence.UI.Controls;
using ZALLAFEN.PrivacyFence.UI.Popups;
using ZALLAFEN.PrivacyFence.UI.ViewModels;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Automation.Peers;

namespace ZALLAFEN.PrivacyFence.UI.Models
{
    public class ApplicationTile : Tile
    {
        #region Fields

        private bool _IsDeleted;
        private Program _Program;

        #endregion

        #region Public Methods

        public override string ToString()
        {
            return "ApplicationTile: " + DisplayName;
        }

        /// <summary>
        /// program must not be null, because its DisplayName and FileName are read before anything
        /// else.
        /// </summary>
        public ApplicationTile(Program program)
        {
            DisplayName = program.DisplayName;
            Tooltip = program.FileName;
            IsSelectable = true;
            Program = program;

            // CanClick returns true, so the click command is enabled for every tile.
            ClickCommand = new DelegateCommand(OnClick, CanClick);
        }

        #endregion

        #region Public Properties

        public bool IsDeleted
        {
            get { return _IsDeleted; }
            set
            {
                if (_IsDeleted != value)
                {
                    _IsDeleted = value;
                    RaisePropertyChanged("IsDeleted");
                }
            }
        }
        
        public Program Program
        {
            get { return _Program; }
            set
            {
                if (_Program != value)
                {
                    _Program = value;
                    RaisePropertyChanged("Program");
                }
            }
        }

        /// <summary>
        /// The public field stays null until AllowedFileTypes is first read; the getter then
        /// creates it, so the property itself never returns null.
        /// </summary>
        public ObservableCollection<FileTypeTile> _AllowedFileTypes;
        public ObservableCollection<FileTypeTile> AllowedFileTypes 
        {
            get
            {
                if (_AllowedFileTypes == null)
                {
                    _AllowedFileTypes = new ObservableCollection<FileTypeTile>();
                }
                return _AllowedFileTypes;
            }
        }

        /// <summary>
        /// Same lazy pattern as AllowedFileTypes: null until BlockedFileExtensions is first read.
        /// </summary>
        public ObservableCollection<FileExtension> _BlockedFileExtensions;
        public ObservableCollection<FileExtension> BlockedFileExtensions 
        {
            get
            {
                if (_BlockedFileExtensions == null)
                {
                    _BlockedFileExtensions = new ObservableCollection<FileExtension>();
                }
                return _BlockedFileExtensions;
            }
        }

        #endregion

        #region Private Methods

        private void OnClick(object param)
        {
            // Passing this tile lets the window read and change its Program and collections
            // directly.
            var window = new TrustedApplicationDetailWindow(this);
            window.Owner = Application.Current.MainWindow;
            // ShowDialog blocks here until the detail window closes, and the owner keeps it in
            // front of the main window.
            window.ShowDialog();
        }

        private bool CanClick(object param)
        {
            return true;
        }

        #endregion
    }
}
