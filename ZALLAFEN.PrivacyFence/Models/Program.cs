/*
 * Describes one executable by its path, with a lazily read display name, the file types it opens,
 * and selection flags for lists. Changing FileName clears the cached display name, so the next
 * read looks at the new file. Every flag raises PropertyChanged only when its value really
 * changes.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;

namespace ZALLAFEN.PrivacyFence.Models
{
    /// <summary>
    /// An executable, identified by its full path, with the file types it opens.
    /// </summary>
    public class Program : NotifyPropertyChangedBase
    {
        private string _FileName;
        private string _DisplayName;
        private ObservableCollection<FileType> _FileTypes;
        private bool _IsSelected;
        private bool _IsSelectable;

        public override string ToString()
        {
            return "Program: " + FileName;
        }

        public string FileName
        {
            get
            {
                return _FileName;
            }
            set
            {
                if (_FileName != value)
                {
                    _FileName = value;
                    // Cleared so that DisplayName reads the new file; DisplayName is raised too,
                    // since its value may differ.
                    _DisplayName = null;
                    RaisePropertyChanged("FileName");
                    RaisePropertyChanged("DisplayName");
                }
            }
        }

        /// <summary>
        /// The file's version-info description, else its file name. Read once per FileName.
        /// </summary>
        public string DisplayName
        {
            get
            {
                // With FileName null nothing gets cached, so every read tries again.
                if (_DisplayName == null)
                {
                    if (File.Exists(FileName))
                        _DisplayName = FileVersionInfo.GetVersionInfo(FileName).FileDescription;

                    // A missing file or an empty description falls back to the name part of the
                    // path: C:\Apps\Word.exe without a description shows as Word.exe.
                    if (String.IsNullOrEmpty(_DisplayName))
                        _DisplayName = Path.GetFileName(FileName);
                }

                return _DisplayName;
            }
        }

        public ObservableCollection<FileType> FileTypes
        {
            get
            {
                // Made on first read and kept, so callers always get the same collection and never
                // null.
                if (_FileTypes == null)
                {
                    _FileTypes = new ObservableCollection<FileType>();
                }

                return _FileTypes;
            }
        }

        public bool IsSelected
        {
            get
            {
                return _IsSelected;
            }
            set
            {
                if (_IsSelected != value)
                {
                    _IsSelected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }
        }

        public bool IsSelectable
        {
            get
            {
                return _IsSelectable;
            }
            set
            {
                if (_IsSelectable != value)
                {
                    _IsSelectable = value;
                    RaisePropertyChanged("IsSelectable");
                }
            }
        }
    }
}
