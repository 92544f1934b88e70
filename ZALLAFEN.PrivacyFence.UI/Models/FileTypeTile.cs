/*
 * Tile for one FileType. It shows the type's description as its name and its extensions as the
 * tooltip, is selectable, and opens a modal ProtectedFileTypeDetailWindow for itself when clicked.
 * FileType and IsDeleted raise PropertyChanged only when the assigned value differs from the
 * stored one.
 */
using ZALLAFEN.PrivacyFence.UI.Controls;
using ZALLAFEN.PrivacyFence.Models;
using System.Windows;
using ZALLAFEN.PrivacyFence.UI.Popups;
using ZALLAFEN.PrivacyFence.UI.ViewModels;

namespace ZALLAFEN.PrivacyFence.UI.Models
{
    public class FileTypeTile : Tile
    {
        public override string ToString()
        {
            return "FileTypeTile: " + DisplayName;
        }

        private FileType _FileType;
        private bool _IsDeleted;

        #region Constructors

        /// <summary>
        /// The type must not be null. Its description and extension string are read once here, for
        /// example "Extensions: " followed by FileExtensionsString.
        /// </summary>
        public FileTypeTile(FileType type)
        {
            // use default properties

            DisplayName = type.Description;
            Tooltip = string.Format("Extensions: {0}", type.FileExtensionsString);
            IsSelectable = true;
            FileType = type;
            ClickCommand = new DelegateCommand(OnClick, CanClick);
        }

        #endregion

        #region Properties

        public FileType FileType
        {
            get
            {
                return _FileType;
            }

            set
            {
                if (_FileType != value)
                {
                    _FileType = value;
                    RaisePropertyChanged("FileType");
                }
            }
        }

        public bool IsDeleted
        {
            get
            {
                return _IsDeleted;
            }

            set
            {
                if (_IsDeleted != value)
                {
                    _IsDeleted = value;
                    RaisePropertyChanged("IsDeleted");
                }
            }
        }

        #endregion

        #region EventHandlers

        private void OnClick(object param)
        {
            // create edit form
            ProtectedFileTypeDetailWindow editform = new ProtectedFileTypeDetailWindow(this);
            // Making the main window the owner keeps the dialog tied to it, and ShowDialog blocks
            // until the dialog closes.
            editform.Owner = Application.Current.MainWindow;

            // show the dialog, will use parent window
            editform.ShowDialog();
        }

        /// <summary>
        /// Always returns true, so the click command is never disabled.
        /// </summary>
        private bool CanClick(object param)
        {
            return true;
        }

        #endregion
    }
}
