using System.Windows;
using System.Windows.Controls;

namespace Calrorio.Controls
{
    /// <summary>
    /// The tab control that the program's wizard pages style (EditUserChannelPage.xaml maps it to this assembly).
    /// </summary>
    public class TabControlEx : TabControl
    {
        // How far the pages slide, and the height of the sliding frame below it; the page styles set them.
        public static readonly DependencyProperty SlidingDistanceProperty =
            DependencyProperty.Register("SlidingDistance", typeof(double), typeof(TabControlEx), new PropertyMetadata(0.0));
        public static readonly DependencyProperty HostedInSlidingFrameBelowProperty =
            DependencyProperty.Register("HostedInSlidingFrameBelow", typeof(double), typeof(TabControlEx), new PropertyMetadata(0.0));

        public double SlidingDistance
        {
            get { return (double)GetValue(SlidingDistanceProperty); }
            set { SetValue(SlidingDistanceProperty, value); }
        }

        public double HostedInSlidingFrameBelow
        {
            get { return (double)GetValue(HostedInSlidingFrameBelowProperty); }
            set { SetValue(HostedInSlidingFrameBelowProperty, value); }
        }
    }
}
