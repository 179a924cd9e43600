/*
 * Builds a centred horizontal bar of four buttons, a count text set through Counts and a countdown
 * text driven by a one-second DispatcherTimer. All four button clicks go out through the single
 * ButtonClicked event, and handlers tell the buttons apart by the sender's Uid. StartCountdown
 * shows the starting number and starts the timer. Each tick lowers secondsLeft by one and shows
 * it, and reaching zero or below calls StopCountdown, which stops the timer and blanks the text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace EllaFen
{
    /// <summary>
    /// The slide show's toolbar: prev, next, replay and cancel buttons (told apart by Uid), the
    /// "n of m" count and a countdown of the seconds left on the current slide.
    /// </summary>
    public class SlideShowToolBar : UserControl
    {
        public delegate void ButtonEventHandler(object sender, RoutedEventArgs e);
        public event ButtonEventHandler ButtonClicked;

        readonly TextBlock txtCounts = new TextBlock { Margin = new Thickness(6, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center };
        readonly TextBlock txtCountdown = new TextBlock { Margin = new Thickness(6, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center };
        readonly DispatcherTimer countdownTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        int secondsLeft;

        public SlideShowToolBar()
        {
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
            foreach (string uid in new[] { "prev", "next", "replay", "cancel" })
            {
                Button button = new Button { Uid = uid, Content = uid, Margin = new Thickness(2), Padding = new Thickness(6, 2, 6, 2) };
                // The Button itself is passed on as sender, so handlers can read its Uid ("prev",
                // "next", "replay" or "cancel").
                button.Click += (s, e) => ButtonClicked?.Invoke(s, e);
                panel.Children.Add(button);
            }
            panel.Children.Add(txtCounts);
            panel.Children.Add(txtCountdown);
            Content = panel;
            countdownTimer.Tick += (s, e) =>
            {
                // Example: StartCountdown(3) shows 3, and the ticks then show 2, 1 and 0. At 0
                // StopCountdown clears the text at once, so the 0 is replaced by empty text
                // straight away.
                secondsLeft--;
                txtCountdown.Text = secondsLeft.ToString();
                if (secondsLeft <= 0)
                    StopCountdown();
            };
        }

        public string Counts
        {
            get { return txtCounts.Text; }
            set { txtCounts.Text = value; }
        }

        public void StartCountdown(int seconds)
        {
            // With seconds of 0 or less, the number is still shown and the first tick takes it
            // below zero, which stops the countdown one second later.
            secondsLeft = seconds;
            txtCountdown.Text = seconds.ToString();
            countdownTimer.Start();
        }

        public void StopCountdown()
        {
            // secondsLeft is left as it is here; only StartCountdown sets it again.
            countdownTimer.Stop();
            txtCountdown.Text = string.Empty;
        }
    }
}
