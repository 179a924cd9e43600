/*
 * A star-rating control whose content Grid holds ToggleButtons, each Tag holding its star number
 * as text. RatingValue is a two-way dependency property, and its change callback checks the first
 * N buttons and clears the rest. Clicking a star sets the rating through the property setter,
 * which clamps the value and raises RatingChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace EllaFen
{
    /// <summary>
    /// Interaction logic for RatingsControl.xaml
    /// </summary>
    public partial class RatingsControl : UserControl
    {
        public RatingsControl()
        {
            InitializeComponent();
        }

        public delegate void RatingChangedHandler(int rating, EventArgs e);
        public event RatingChangedHandler RatingChanged;

        /// <summary>
        /// Upper bound used by the RatingValue setter.
        /// </summary>
        int _maxValue = 5;

        public static readonly DependencyProperty RatingValueProperty = DependencyProperty.Register(
                                                        "RatingValue",
                                                        typeof(int),                // Property type
                                                        typeof(RatingsControl),    // Property owner type
                                                        new FrameworkPropertyMetadata(
                                                            0,                      // default Value
                                                            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(RatingValueChanged)
                                                            )
                                                        );

        public int RatingValue
        {
            get { return (int)GetValue(RatingValueProperty); }
            // Clamps into 0 to _maxValue, so -2 stores 0 and 7 stores 5. Bindings call SetValue
            // directly, so they bypass this clamp and the event.
            set
            {
                if (value < 0)
                    SetValue(RatingValueProperty, 0);
                else if (value > _maxValue)
                    SetValue(RatingValueProperty, _maxValue);
                else
                    SetValue(RatingValueProperty, value);
                RatingChanged?.Invoke(value, null);
            }
        }

        static void RatingValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            RatingsControl rc = sender as RatingsControl;
            int iVal = (int)e.NewValue;

            // Children are matched by position, so non-toggle children are skipped but still
            // count. For example, with iVal 3, children 0 to 2 are checked and the rest cleared.
            UIElementCollection childs = (rc.Content as Grid).Children;
            ToggleButton tb = null;
            for (var i = 0; i < iVal; i++)
            {
                tb = childs[i] as ToggleButton;
                if (tb != null)
                    tb.IsChecked = true;
            }
            for (var i = iVal; i < childs.Count; i++)
            {
                tb = childs[i] as ToggleButton;
                if (tb != null)
                    tb.IsChecked = false;
            }

        }

        /// <summary>
        /// By the time Click fires, the ToggleButton has already flipped IsChecked. With rating 3,
        /// clicking star 5 (now checked) gives 5, and clicking star 2 gives 2 because 2 &lt; 3.
        /// Clicking star 3 again unchecks it, so the rating drops to 2.
        /// </summary>
        private void RatingButtonClickEventHandler(object sender, RoutedEventArgs e)
        {
            ToggleButton tb = sender as ToggleButton;
            int value = int.Parse((string)tb.Tag);

            if (tb.IsChecked.Value || (value < RatingValue))
            {
                RatingValue = value;
            }
            else
            {
                RatingValue = value - 1;
            }

            // Marks the click handled so it does not bubble further.
            e.Handled = true;
        }
    }

}
