/*
 * Button with an optional check marker. When the marker is pressed, IsChecked flips instead of the
 * normal press, and IsSelectable and IsChecked together drive named visual states. OnApplyTemplate
 * fetches three marker elements from the template and applies the current states. Every later
 * change to either flag reapplies the states through UpdateVisualStates. Checked is shown only
 * while the button is also selectable, so IsChecked can be true while the control displays
 * Unchecked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ZALLAFEN.PrivacyFence.UI.Controls
{
    public class MetroSelectableButton : Button
    {
        #region Fields

        /// <summary>
        /// Template elements that make up the check marker. They are only compared against the
        /// source of a press, and each is null when the template has no element of that name.
        /// </summary>
        private Polygon UncheckedPolygon;
        private Polygon CheckedPolygon;
        private Path CheckIcon;

        #endregion
        #region Overridden Methods

        /// <summary>
        /// Uses the style keyed by this type rather than the Button style.
        /// </summary>
        public MetroSelectableButton()
            : base()
        {
            this.DefaultStyleKey = typeof(ZALLAFEN.PrivacyFence.UI.Controls.MetroSelectableButton);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // get control references
            UncheckedPolygon = (Polygon)(GetTemplateChild("UncheckedPolygon"));
            CheckedPolygon = (Polygon)(GetTemplateChild("CheckedPolygon"));
            CheckIcon = (Path)(GetTemplateChild("CheckIcon"));

            // update the states on the current control
            UpdateVisualStates();
        }

        #endregion
        #region Methods

        /// <summary>
        /// Sets two separate state groups. Selectable or NotSelectable comes from IsSelectable
        /// alone. Checked or Unchecked comes from IsSelectable and IsChecked together. Example:
        /// IsSelectable false and IsChecked true gives NotSelectable and Unchecked; IsSelectable
        /// true and IsChecked true gives Selectable and Checked.
        /// </summary>
        private void UpdateVisualStates()
        {
            // selectable?
            if (IsSelectable)
            {
                VisualStateManager.GoToState(this, "Selectable", true);
            }
            else
            {
                VisualStateManager.GoToState(this, "NotSelectable", true);
            }

            // checked?
            if (IsSelectable && IsChecked)
            {
                VisualStateManager.GoToState(this, "Checked", true);
            }
            else
            {
                VisualStateManager.GoToState(this, "Unchecked", true);
            }
        }

        #endregion

        #region Input Events

        /// <summary>
        /// A press whose original source is one of the marker elements only flips IsChecked and
        /// skips the base handler, so the button does not enter its pressed state from it. Any
        /// other press gets normal Button handling. The toggle does not consult IsSelectable; it
        /// depends only on which element received the press.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // is it the check marker?
            if (e.OriginalSource == UncheckedPolygon || e.OriginalSource == CheckedPolygon || e.OriginalSource == CheckIcon)
            {
                // check toggle
                IsChecked = !IsChecked;
            }
            else
            {
                // run base code
                base.OnMouseLeftButtonDown(e);
            }
        }

        #endregion

        #region Dependency Properties

        public static readonly DependencyProperty IsSelectableProperty =
            DependencyProperty.Register("IsSelectable", typeof(bool), typeof(MetroSelectableButton),
            new PropertyMetadata(false, OnIsSelectableChanged));

        [System.ComponentModel.Category("Common Properties")]
        public bool IsSelectable
        {
            get
            {
                return (bool)GetValue(IsSelectableProperty);
            }
            set
            {
                SetValue(IsSelectableProperty, value);
            }
        }

        private static void OnIsSelectableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // get the right type
            MetroSelectableButton lcontrol = (MetroSelectableButton)d;
            lcontrol.OnIsSelectableChanged(e);
        }

        /// <summary>
        /// Any change in either direction refreshes both state groups, because the Checked state
        /// also depends on IsSelectable.
        /// </summary>
        protected virtual void OnIsSelectableChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateVisualStates();
        }

        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(MetroSelectableButton),
            new PropertyMetadata(false, OnIsCheckedChanged));

        [System.ComponentModel.Category("Common Properties")]
        public bool IsChecked
        {
            get
            {
                return (bool)GetValue(IsCheckedProperty);
            }
            set
            {
                SetValue(IsCheckedProperty, value);
            }
        }

        private static void OnIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // get the right type
            MetroSelectableButton lcontrol = (MetroSelectableButton)d;
            lcontrol.OnIsCheckChanged(e);
        }

        /// <summary>
        /// Reapplies both state groups; this runs for presses on the marker as well as for values
        /// set in code or by binding.
        /// </summary>
        protected virtual void OnIsCheckChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateVisualStates();
        }

        // SelectionBrush
        public static readonly DependencyProperty SelectionBrushProperty =
            DependencyProperty.Register("SelectionBrush", typeof(Brush), typeof(MetroSelectableButton),
            new PropertyMetadata(new SolidColorBrush()));

        // Brush to apply when the button is selected
        [System.ComponentModel.Category("Brushes")]
        public Brush SelectionBrush
        {
            // Defaults to a new SolidColorBrush with no color set, which is transparent. It has no
            // callback and only stores the brush.
            get
            {
                return (Brush)GetValue(SelectionBrushProperty);
            }
            set
            {
                SetValue(SelectionBrushProperty, value);
            }
        }

        #endregion
    }
}
