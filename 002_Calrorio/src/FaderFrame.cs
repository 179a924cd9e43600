using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;

namespace Calrorio
{
    /// <summary>
    /// A frame without navigation bar whose pages fade in when navigated to.
    /// </summary>
    public class FaderFrame : Frame
    {
        public Duration FadeDuration { get; set; } = new Duration(TimeSpan.FromMilliseconds(300));

        public FaderFrame()
        {
            NavigationUIVisibility = NavigationUIVisibility.Hidden;
            Navigated += (s, e) => BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, FadeDuration));
        }
    }
}
