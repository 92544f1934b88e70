/*
 * Button that shows an image with a caption on one of its four sides, plus an optional overlay
 * image, a caption style and a hover glow, all held as dependency properties. The caption side
 * becomes one of the PlacementStates visual states. UpdatePlacementStates maps the current Dock
 * value to a state name, and it runs both when the template is applied and whenever
 * CaptionPlacement changes. GlowColor is not used directly: its change callback rebuilds the
 * HoverEffect drop shadow from the new color. The remaining properties only store values and have
 * no callbacks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace ZALLAFEN.PrivacyFence.UI.Controls
{
    // You have a image that you want to put a caption either to the Left, Right, Top, Bottom
    [TemplateVisualState(Name = "MouseOver", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Disabled", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Unfocused", GroupName = "FocusStates")]
    [TemplateVisualState(Name = "Focused", GroupName = "FocusStates")]
    [TemplateVisualState(Name = "Top", GroupName = "PlacementStates")]

    [TemplatePart(Name = "overlayButtonImage", Type = typeof(System.Windows.Controls.Image))]

    [TemplateVisualState(Name = "Bottom", GroupName = "PlacementStates")]
    [TemplatePart(Name = "imageGrid", Type = typeof(System.Windows.Controls.Grid))]

    [TemplateVisualState(Name = "Left", GroupName = "PlacementStates")]
    [TemplateVisualState(Name = "Right", GroupName = "PlacementStates")]
    [TemplatePart(Name = "imageButtonImage", Type = typeof(System.Windows.Controls.Image))]
    [TemplateVisualState(Name = "Pressed", GroupName = "CommonStates")]
    [TemplatePart(Name = "captionTextBlock", Type = typeof(System.Windows.Controls.TextBlock))]
    [TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
    public class ImageButton : System.Windows.Controls.Button
    {
        #region Constructors

        /// <summary>
        /// Setting DefaultStyleKey to this type makes WPF use the style keyed by ImageButton rather
        /// than the plain Button style.
        /// </summary>
        public ImageButton()
            : base()
        {
            // override style
            this.DefaultStyleKey = typeof(ZALLAFEN.PrivacyFence.UI.Controls.ImageButton);

        }
        #endregion

        #region Overridden Methods

        /// <summary>
        /// Visual states can only be entered once a template exists, so the current placement is
        /// applied here. This is also the only place the default Bottom placement takes effect,
        /// because the change callback fires only when CaptionPlacement moves away from its
        /// default.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // setup for initial display
            UpdatePlacementStates();
        }

        #endregion

        #region Dependency Properties

        // use a DependencyProperty as the backing store for Caption
        public static readonly DependencyProperty CaptionTextProperty =
            DependencyProperty.Register("CaptionText", typeof(string), typeof(ImageButton),
            new PropertyMetadata(string.Empty));

        /// <summary>
        /// text of the caption
        /// </summary>
        [System.ComponentModel.Category("Common Properties")]
        public string CaptionText
        {
            // Defaults to an empty string rather than null, so anything reading the caption gets a
            // string even when none was set.
            get 
            { 
                return (string)GetValue(CaptionTextProperty); 
            }

            set 
            { 
                SetValue(CaptionTextProperty, value); 
            }
        }

        // CaptionPlacement
        public static readonly DependencyProperty CaptionPlacementProperty =
            DependencyProperty.Register("CaptionPlacement", typeof(Dock), typeof(ImageButton),
            new PropertyMetadata(Dock.Bottom, OnCaptionPlacementChanged));

        /// <summary>
        /// control where to place the caption
        /// </summary>
        [System.ComponentModel.Category("Layout")]
        public Dock CaptionPlacement
        {
            // Defaults to Dock.Bottom. Setting a different value runs OnCaptionPlacementChanged,
            // which moves the control into the visual state of the same name.
            get 
            { 
                return (Dock)GetValue(CaptionPlacementProperty); 
            }
            
            set 
            { 
                SetValue(CaptionPlacementProperty, value);

            }
        }

        /// <summary>
        /// PropertyMetadata requires a static callback. It casts the owner to ImageButton and
        /// forwards to the overridable instance handler, so subclasses can extend placement
        /// handling by overriding OnCaptionPlacmentChanged.
        /// </summary>
        static private void OnCaptionPlacementChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // get the right type
            ImageButton lcontrol = (ImageButton)d;
            lcontrol.OnCaptionPlacmentChanged(e);
        }

        /// <summary>
        /// Virtual hook: an override that does not call the base leaves the visual state no longer
        /// following the property.
        /// </summary>
        protected virtual void OnCaptionPlacmentChanged(DependencyPropertyChangedEventArgs e)
        {
            // is the new value a dock type
            if (e.NewValue is System.Windows.Controls.Dock)
            {
                // Reads CaptionPlacement rather than e.NewValue; inside the callback both already
                // hold the same new value.
                UpdatePlacementStates();
            }
        }

        /// <summary>
        /// Maps each Dock value to the PlacementStates state of the same name, with transitions on;
        /// for example Dock.Left goes to "Left" and Dock.Top to "Top". Before a template is applied
        /// GoToState finds no states and does nothing, which is why OnApplyTemplate calls this
        /// again.
        /// </summary>
        private void UpdatePlacementStates()
        {
            // determine placement
            switch (this.CaptionPlacement)
            {
                case Dock.Left:
                    {
                        // goto left
                        VisualStateManager.GoToState(this, "Left", true);
                    }
                    break;

                case Dock.Top:
                    {
                        // goto top
                        VisualStateManager.GoToState(this, "Top", true);
                    }
                    break;

                case Dock.Right:
                    {
                        // goto right
                        VisualStateManager.GoToState(this, "Right", true);
                    }
                    break;

                case Dock.Bottom:
                    {
                        // goto bottom
                        VisualStateManager.GoToState(this, "Bottom", true);
                    }
                    break;

                // A value outside the four Dock members leaves the current placement state as it
                // was.
                default:
                    break;
            }
        }

        // CaptionStyle
        public static readonly DependencyProperty CaptionStyleProperty =
            DependencyProperty.Register("CaptionStyle", typeof(Style), typeof(ImageButton),
            new PropertyMetadata(null));

        // text style on the screen
        public Style CaptionStyle
        {
            // Null by default and stored without a change callback, so setting it triggers nothing
            // in this class.
            get 
            { 
                return (Style)GetValue(CaptionStyleProperty); 
            }

            set 
            { 
                SetValue(CaptionStyleProperty, value); 
            }
        }

        // GlowColor
        public static readonly DependencyProperty GlowColorProperty =
            DependencyProperty.Register("GlowColor", typeof(Color), typeof(ImageButton),
            new PropertyMetadata(Color.FromArgb(0xFF, 0xFF, 00, 00), OnGlowColorChanged));

        // Color of the glow on mouse over
        [System.ComponentModel.Category("Brushes")]
        public Color GlowColor
        {
            // Defaults to opaque red (alpha and red 0xFF, green and blue 0). The callback fires
            // only on a change, so HoverEffect keeps its own transparent default until GlowColor
            // is set to a color other than this one.
            get 
            { 
                return (Color)GetValue(GlowColorProperty); 
            }
            
            set 
            { 
                SetValue(GlowColorProperty, value);
            }
        }

        /// <summary>
        /// Replaces HoverEffect with a new DropShadowEffect in the new color. Setting GlowColor
        /// therefore overwrites any HoverEffect assigned earlier, while setting HoverEffect
        /// afterwards replaces the glow. With ShadowDepth 0 the 315 degree direction has no visible
        /// offset, so the blur of 100 spreads evenly around the content. Opacity 0 keeps the shadow
        /// invisible until its opacity is raised.
        /// </summary>
        static private void OnGlowColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // get the right type
            ImageButton lcontrol = (ImageButton)d;

            // is the new value a color
            if (e.NewValue is Color)
            {
                // set default glow
                lcontrol.SetValue(HoverEffectProperty, new DropShadowEffect()
                {
                    BlurRadius = 100,
                    Color = (Color)e.NewValue,
                    Direction = 315,
                    Opacity = 0,
                    ShadowDepth = 0
                });
            }
            else
            {
                // clear the effect
                lcontrol.SetValue(HoverEffectProperty, null);
            }
        }

        // HoverEffect
        public static readonly DependencyProperty HoverEffectProperty =
            DependencyProperty.Register("HoverEffect", typeof(Effect), typeof(ImageButton),
            new PropertyMetadata(
                new DropShadowEffect()
                { BlurRadius = 100, Color = Color.FromArgb(0x00, 0x00, 00, 00), Direction = 315, Opacity = 0, ShadowDepth = 0 }
                ));

        // Effect of the glow on mouse over
        public Effect HoverEffect
        {
            // The default has the same shape as the shadow built from GlowColor but uses a fully
            // transparent color and opacity 0, so nothing glows until GlowColor or HoverEffect is
            // set. This one default instance sits in the metadata and is shared by every
            // ImageButton without a value of its own.
            get 
            { 
                return (Effect)GetValue(HoverEffectProperty); 
            }
            
            set 
            { 
                SetValue(HoverEffectProperty, value);
            }
        }

        // Image Imagesource
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(ImageButton),
            new PropertyMetadata(null));

        // image to use for the button
        [System.ComponentModel.Category("Common Properties")]
        public ImageSource ImageSource
        {
            // Null by default. The main image and the overlay image are separate properties and
            // can be set independently.
            get 
            { 
                return (ImageSource)GetValue(ImageSourceProperty); 
            }

            set 
            { 
                SetValue(ImageSourceProperty, value);
            }
        }

        // Image image Controls.MaxHeight
        public static readonly DependencyProperty MaxImageHeightProperty =
            DependencyProperty.Register("MaxImageHeight", typeof(double), typeof(ImageButton),
            new PropertyMetadata(double.PositiveInfinity));

        // maximum height of the image
        [System.ComponentModel.Category("Layout")]
        public double MaxImageHeight
        {
            // Defaults to positive infinity, the same unbounded default WPF uses for MaxHeight, so
            // no limit applies until a finite value is set.
            get 
            { 
                return (double)GetValue(MaxImageHeightProperty); 
            }
            
            set 
            { 
                SetValue(MaxImageHeightProperty, value);
            }
        }

        // Image image Controls.MaxWidth
        public static readonly DependencyProperty MaxImageWidthProperty =
            DependencyProperty.Register("MaxImageWidth", typeof(double), typeof(ImageButton),
            new PropertyMetadata(double.PositiveInfinity));

        // maximum width of the image
        [System.ComponentModel.Category("Layout")]
        public double MaxImageWidth
        {
            // Has the same unbounded default as MaxImageHeight. Height and width limits are
            // independent, so setting only one leaves the other unlimited.
            get 
            { 
                return (double)GetValue(MaxImageWidthProperty); 
            }
            
            set 
            { 
                SetValue(MaxImageWidthProperty, value);
            }
        }

        // Image overlay Imagesource
        public static readonly DependencyProperty OverlayImageSourceProperty =
            DependencyProperty.Register("OverlayImageSource", typeof(ImageSource), typeof(ImageButton),
            new PropertyMetadata(null));

        // overlay image to use for the button
        [System.ComponentModel.Category("Common Properties")]
        public ImageSource OverlayImageSource
        {
            // Null by default, meaning no overlay source is supplied unless one is assigned.
            get 
            { 
                return (ImageSource)GetValue(OverlayImageSourceProperty); 
            }
            
            set 
            { 
                SetValue(OverlayImageSourceProperty, value);
            }
        }

        // Overlay Image image Controls.MaxHeight
        public static readonly DependencyProperty MaxOverlayImageHeightProperty =
            DependencyProperty.Register("MaxOverlayImageHeight", typeof(double), typeof(ImageButton),
            new PropertyMetadata(double.PositiveInfinity));

        // maximum height of the overlay image
        [System.ComponentModel.Category("Layout")]
        public double MaxOverlayImageHeight
        {
            // Unbounded by default and kept separate from the main image limits, so the overlay
            // can be capped smaller than the main image.
            get 
            { 
                return (double)GetValue(MaxOverlayImageHeightProperty); 
            }
            
            set 
            { 
                SetValue(MaxOverlayImageHeightProperty, value);
            }
        }

        // Overlay Image image Controls.MaxWidth
        public static readonly DependencyProperty MaxOverlayImageWidthProperty =
            DependencyProperty.Register("MaxOverlayImageWidth", typeof(double), typeof(ImageButton),
            new PropertyMetadata(double.PositiveInfinity));

        // maximum width of the overlay image
        [System.ComponentModel.Category("Layout")]
        public double MaxOverlayImageWidth
        {
            // Same unbounded default as MaxOverlayImageHeight and independent of it.
            get 
            { 
                return (double)GetValue(MaxOverlayImageWidthProperty); 
            }
            
            set 
            { 
                SetValue(MaxOverlayImageWidthProperty, value);
            }
        }

        // Image overlay image Controls.HorizontalAlignment
        public static readonly DependencyProperty OverlayImageHorizontalAlignmentProperty =
            DependencyProperty.Register("OverlayImageHorizontalAlignment", typeof(HorizontalAlignment), typeof(ImageButton),
            new PropertyMetadata(HorizontalAlignment.Right));

        // where to orient the overlay image
        [System.ComponentModel.Category("Layout")]
        public HorizontalAlignment OverlayImageHorizontalAlignment
        {
            // With the vertical default of Bottom, this Right default places the overlay in the
            // bottom-right corner unless either value is changed.
            get 
            { 
                return (HorizontalAlignment)GetValue(OverlayImageHorizontalAlignmentProperty); 
            }
            
            set 
            { 
                SetValue(OverlayImageHorizontalAlignmentProperty, value);
            }
        }

        // Image overlay image Controls.VerticalAlignment
        public static readonly DependencyProperty OverlayImageVerticalAlignmentProperty =
            DependencyProperty.Register("OverlayImageVerticalAlignment", typeof(VerticalAlignment), typeof(ImageButton),
            new PropertyMetadata(VerticalAlignment.Bottom));

        // where to orient the overlay image
        [System.ComponentModel.Category("Layout")]
        public VerticalAlignment OverlayImageVerticalAlignment
        {
            get 
            { 
                return (VerticalAlignment)GetValue(OverlayImageVerticalAlignmentProperty); 
            }
            
            set 
            { 
                SetValue(OverlayImageVerticalAlignmentProperty, value);
            }
        }

        #endregion

    }
}
