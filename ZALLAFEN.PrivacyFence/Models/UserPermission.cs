/*
 * Defines change-notifying model objects: a FileType groups FileExtension items and Program
 * entries, and a Product holds its own Program collection plus version, identifier and Publisher.
 * Most setters store a value and raise a property-changed event only when the new value differs,
 * so assigning the same value again stays silent. Collections are created on first read instead of
 * in a constructor, so every collection getter returns a non-null instance. FileType derives
 * display strings by joining extensions or program names with ", ", and it caches a sorted program
 * list from its first read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;


namespace ZALLAFEN.PrivacyFence.Models
{
    /// <summary>
    /// Points back at its FileType through the FileType property; that setter does not add the item
    /// to the type's FileExtensions, so callers keep both sides in step.
    /// </summary>
    public class FileExtension : NotifyPropertyChangedBase
    {
        private FileType _FileType;
        private string _Description;
        private string _Extension;
        private bool _IsDeleted;

        public override string ToString()
        {
            // For Extension ".txt" this gives "FileExtension: .txt"; a null Extension leaves just
            // the prefix.
            return "FileExtension: " + Extension;
        }

        /// <summary>
        /// Gets or sets the FileType that this file extension belongs too.
        /// </summary>
        public FileType FileType
        {
            get
            {
                return _FileType;
            }
            set
            {
                // FileType has no equality override here, so this compares references: a different
                // object with the same Name still raises the event.
                if (_FileType != value)
                {
                    _FileType = value;
                    RaisePropertyChanged("FileType");
                }
            }
        }

        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                if (_Description != value)
                {
                    _Description = value;
                    RaisePropertyChanged("Description");
                }
            }
        }

        public string Extension
        {
            get
            {
                return _Extension;
            }
            set
            {
                // String inequality compares contents, so assigning an equal string raises
                // nothing.
                if (_Extension != value)
                {
                    _Extension = value;
                    RaisePropertyChanged("Extension");
                }
            }
        }

        /// <summary>
        /// Only a flag: setting it does not remove the item from any FileExtensions collection.
        /// </summary>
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
    }

    public class FileType : NotifyPropertyChangedBase
    {
        private string _Name;
        private string _Description;
        /// <summary>
        /// Created by the FileExtensions getter, which also attaches the handler that announces
        /// FileExtensionsString changes.
        /// </summary>
        private ObservableCollection<FileExtension> _FileExtensions;
        private ObservableCollection<Program> _Programs;
        /// <summary>
        /// Sorted copy of Programs, filled once on the first read of ProgramsView.
        /// </summary>
        private List<Program> _ProgramsView;

        private bool _IsSelected;
        private bool _IsSelectable;

        public override string ToString()
        {
            return "FileType: " + Name;
        }

        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                if (_Name != value)
                {
                    _Name = value;
                    RaisePropertyChanged("Name");
                }
            }
        }

        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                if (_Description != value)
                {
                    _Description = value;
                    RaisePropertyChanged("Description");
                }
            }
        }

        public ObservableCollection<FileExtension> FileExtensions
        {
            get
            {
                if (_FileExtensions == null)
                {
                    _FileExtensions = new ObservableCollection<FileExtension>();
                    // Fires on add, remove, replace, move and reset; editing an existing item's
                    // Extension does not change the collection, so no FileExtensionsString event
                    // is raised for that.
                    _FileExtensions.CollectionChanged += (s, e) => 
                    {
                        RaisePropertyChanged("FileExtensionsString");
                    };
                }
        
                return _FileExtensions;
            }
        }

        public string FileExtensionsString
        {
            get
            {
                // Example: extensions ".jpg" then ".png" give ".jpg, .png"; an empty collection
                // gives an empty string; order is insertion order, unlike ProgramsString.
                var extensions = FileExtensions.Select(ext => ext.Extension);
                return String.Join(", ", extensions);
            }
        }
    
        public string ProgramsString
        {
            get
            {
                // Programs has no CollectionChanged handler here, so adding or removing programs
                // raises no change event for this string even though its value changes.
                var programs = Programs.OrderBy(prog => prog.DisplayName).Select(prog => prog.DisplayName);
                return String.Join(", ", programs);
            }
        }

        public ObservableCollection<Program> Programs
        {
            get
            {
                if (_Programs == null)
                {
                    _Programs = new ObservableCollection<Program>();
                }

                return _Programs;
            }
        }
        
        public List<Program> ProgramsView
        {
            get
            {
                if(_ProgramsView == null)
                {
                    // The copy is taken once; programs added to or removed from Programs later do
                    // not appear in it, and no event is raised for ProgramsView.
                    _ProgramsView = Programs.OrderBy(p => p.DisplayName).ToList();
                }
                
                return _ProgramsView;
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

    /// <summary>
    /// Plain auto-properties: setting them raises no change notification even though the class
    /// derives from NotifyPropertyChangedBase.
    /// </summary>
    public class Link : NotifyPropertyChangedBase
    {
        public LinkLocations Location { get; set; }
        public string Path { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Where a Link's shortcut lies.
    /// </summary>
    public enum LinkLocations
    {
        Desktop,
        StartMenu
    }

    /// <summary>
    /// No equality override, so Product's Publisher setter compares instances by reference.
    /// </summary>
    public class Publisher
    {
        public string Name { get; set; }
    }

    public class Product : NotifyPropertyChangedBase
    {
        private string _Name;
        private string _Version;
        private Guid _GlobalId;
        private bool _IsMSI;
        private Publisher _Publisher;

        private ObservableCollection<Program> _Programs;

        public override string ToString()
        {
            return "Product: " + Name;
        }

        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                if (_Name != value)
                {
                    _Name = value;
                    RaisePropertyChanged("Name");
                }
            }
        }

        public string Version
        {
            get
            {
                return _Version;
            }
            set
            {
                if (_Version != value)
                {
                    _Version = value;
                    RaisePropertyChanged("Version");
                }
            }
        }

        public Guid GlobalId
        {
            get
            {
                return _GlobalId;
            }
            set
            {
                // Guid comparison is by value, so assigning an equal identifier raises nothing.
                if (_GlobalId != value)
                {
                    _GlobalId = value;
                    RaisePropertyChanged("GlobalId");
                }
            }
        }

        public bool IsMSI
        {
            get
            {
                return _IsMSI;
            }
            set
            {
                if (_IsMSI != value)
                {
                    _IsMSI = value;
                    RaisePropertyChanged("IsMSI");
                }
            }
        }

        public Publisher Publisher
        {
            get
            {
                return _Publisher;
            }
            set
            {
                // Reference comparison: a new Publisher with the same Name still counts as a
                // change and raises the event.
                if (_Publisher != value)
                {
                    _Publisher = value;
                    RaisePropertyChanged("Publisher");
                }
            }
        }

        /// <summary>
        /// Independent of any FileType.Programs collection; nothing here keeps the two in step.
        /// </summary>
        public ObservableCollection<Program> Programs
        {
            get
            {
                if(_Programs == null)
                {
                    _Programs = new ObservableCollection<Program>();
                }

                return _Programs;
            }
        }


    }
}
