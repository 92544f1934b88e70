/*
 * Holds the display state of one tile for WPF binding: two texts, a rank, two images, two brushes
 * and two flags, each in a private field behind a property. Each setter writes its field and then
 * calls the base RaisePropertyChanged with the property's name as a string literal, and a binding
 * refreshes only when that literal matches the property name exactly. The base discards exceptions
 * thrown by handlers, so a failing handler does not undo the assignment.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using ZALLAFEN.PrivacyFence.Models;
using ZALLAFEN.PrivacyFence.UI.Models;

namespace ZALLAFEN.PrivacyFence.UI.Controls
{
    /// <summary>
    /// A bindable tile model. Each setter raises PropertyChanged only when the value differs, so
    /// assigning the same value is silent. Strings compare by content. Images and brushes compare
    /// by reference, so a new but identical-looking instance still notifies.
    /// </summary>
    public class Tile : NotifyPropertyChangedBase, ITile
    {
        #region Fields

        /// <summary>
        /// These fields are written only inside the setters, so a direct write to one would change
        /// the value without any notification to bindings.
        /// </summary>
        private string _DisplayName;
        private string _Tooltip;
        private int _Rank;
        private BitmapImage _Image;
        private BitmapImage _OverlayImage;
        private Brush _BackgroundBrush;
        private Brush _SelectionBrush;

        /// <summary>
        /// IsSelectable and IsChecked are independent here: a tile can be checked while not
        /// selectable, and nothing in this class ties one flag to the other.
        /// </summary>
        private bool _IsSelectable;
        private bool _IsChecked;

        #endregion
        /// <summary>
        /// Leaves every field at its default: null texts, images and brushes, Rank 0, and both
        /// flags false.
        /// </summary>
        public Tile() { }

        #region Properties

        public string DisplayName
        {
            get
            {
                return _DisplayName;
            }

            set
            {
                // A new tile holds null, so setting "" raises DisplayName because null and ""
                // differ, while setting null again is silent.
                if (_DisplayName != value)
                {
                    // The field is assigned before the event, so a handler that reads DisplayName
                    // during the event sees the new text.
                    _DisplayName = value;
                    RaisePropertyChanged("DisplayName");
                }
            }
        }

        public string Tooltip
        {
            get
            {
                return _Tooltip;
            }

            set
            {
                // Same comparison rule as DisplayName: null to "" notifies, while repeating the
                // same text does not.
                if (_Tooltip != value)
                {
                    _Tooltip = value;
                    RaisePropertyChanged("Tooltip");
                }
            }
        }

        public int Rank
        {
            get
            {
                return _Rank;
            }

            set
            {
                // Rank starts at 0, so assigning 0 to a new tile raises nothing, while assigning 5
                // raises once and assigning 5 again is silent.
                if (_Rank != value)
                {
                    _Rank = value;
                    RaisePropertyChanged("Rank");
                }
            }
        }

        public BitmapImage Image
        {
            get
            {
                return _Image;
            }

            set
            {
                // Clearing an image that is already null raises nothing.
                if (_Image != value)
                {
                    _Image = value;
                    RaisePropertyChanged("Image");
                }
            }
        }

        public BitmapImage OverlayImage
        {
            get
            {
                return _OverlayImage;
            }

            set
            {
                if (_OverlayImage != value)
                {
                    _OverlayImage = value;
                    RaisePropertyChanged("OverlayImage");
                }
            }
        }

        public Brush BackgroundBrush
        {
            get
            {
                return _BackgroundBrush;
            }

            set
            {
                if (_BackgroundBrush != value)
                {
                    _BackgroundBrush = value;
                    RaisePropertyChanged("BackgroundBrush");
                }
            }
        }

        public Brush SelectionBrush
        {
            get
            {
                return _SelectionBrush;
            }

            set
            {
                if (_SelectionBrush != value)
                {
                    _SelectionBrush = value;
                    RaisePropertyChanged("SelectionBrush");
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
                // Both flags start false, so assigning false to a new tile is silent and only the
                // first change to true notifies.
                if (_IsSelectable != value)
                {
                    _IsSelectable = value;
                    RaisePropertyChanged("IsSelectable");
                }
            }
        }

        public bool IsChecked
        {
            get
            {
                return _IsChecked;
            }

            set
            {
                if (_IsChecked != value)
                {
                    // The field changes before IsChecked is raised, so a handler that reads the
                    // property sees the new state.
                    _IsChecked = value;
                    RaisePropertyChanged("IsChecked");
                }
            }
        }

        /// <summary>
        /// This plain auto-property raises no PropertyChanged. It must be assigned before a binding
        /// reads it, as the FileTypeTile constructor does.
        /// </summary>
        public ICommand ClickCommand { get; set; }

        #endregion
    }
}
