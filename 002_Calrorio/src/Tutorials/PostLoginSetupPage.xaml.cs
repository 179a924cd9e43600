/*
 * Runs a post-login setup wizard that hosts four setup pages in a frame and slides between them
 * with storyboard animations. _currentIndex records which page is shown. The navigation and cancel
 * animations share _isAnimating, so only one runs at a time and RunCommand ignores commands while
 * one is running. Moving forward past the last page finishes the wizard by raising ButtonClick
 * with "done". Skipping or cancelling plays a cancel animation and then raises "skip". Status text
 * can be set from any thread, and every page change clears it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Calrorio.Tutorials
{
    public partial class PostLoginSetupPage : Page
    {
        /// <summary>
        /// Each setup page is created once, and the same instance is navigated to every time its
        /// step is shown.
        /// </summary>
        private List<Page> _panels = new List<Page>();
        private int _currentIndex = 0;
        private bool _neverShowAgain = false;
        /// <summary>
        /// True from the start of a slide or cancel animation until its final Completed handler
        /// runs; while it is set, RunCommand and new animations are refused.
        /// </summary>
        private bool _isAnimating = false;

        public delegate void ButtonClickDelegate(String strCommand);

        public event ButtonClickDelegate ButtonClick;

        public PostLoginSetupPage()
        {
            InitializeComponent();
            // The never-show-again box starts hidden, so NeverShowAgain only changes if the box is
            // made visible and toggled.
            chkNeverShowAgain.Visibility = System.Windows.Visibility.Collapsed;
            LoadPanels();
            ShowPanel(0);
        }

        /// <summary>
        /// Display a status/error message at the top of the setup page.
        /// </summary>
        public void SetStatus(string text)
        {
            // The update is queued on the page's dispatcher so callers on other threads can use
            // it; null or empty text hides the status line instead of showing it blank.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (String.IsNullOrEmpty(text))
                {
                    txtStatus.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    txtStatus.Text = text;
                    txtStatus.Visibility = System.Windows.Visibility.Visible;
                }
            }));
        }

        private void LoadPanels()
        {
            _panels.Add(new OptInsSetupPage());
            _panels.Add(new SendVeamSetupPage());
            _panels.Add(new CreateChannelSetupPage());
            _panels.Add(new UserProfileSetupPage());
        }

        private void ShowPanel(int index)
        {
            // Out-of-range indexes are ignored and nothing changes.
            if (index < 0 || index >= _panels.Count) return;
            _currentIndex = index;
            SetStatus(null);
            PageFrame.Navigate(_panels[_currentIndex]);

            // On the fourth page (index 3) the button reads "done", which matches RunCommand
            // completing the wizard on "next" there.
            bool isLast = (_currentIndex == _panels.Count - 1);
            txtNextButton.Text = isLast ? "done" : "next";
        }

        private void AnimateToPanel(int newIndex)
        {
            // Bounds are checked before the flag is set, so a refused move cannot leave
            // _isAnimating stuck at true.
            if (_isAnimating) return;
            if (newIndex < 0 || newIndex >= _panels.Count) return;
            _isAnimating = true;

            // The storyboard resource is cloned so the Completed handlers added below belong to
            // this run only.
            var clockSlideOut = ((System.Windows.Media.Animation.Storyboard)this.FindResource("PageSlideOut")).Clone();
            clockSlideOut.Completed += (s, e) =>
            {
                // The frame switches pages between slide-out and slide-in, so the page that slides
                // in is the new one.
                ShowPanel(newIndex);

                var clockSlideIn = ((System.Windows.Media.Animation.Storyboard)this.FindResource("PageSlideIn")).Clone();
                clockSlideIn.Completed += (s2, e2) =>
                {
                    _isAnimating = false;
                };
                clockSlideIn.Begin(this);
            };
            clockSlideOut.Begin(this);
        }

        /// <summary>
        /// Navigate to the next panel. Returns false if already on last panel.
        /// </summary>
        private bool ShowNextPanel()
        {
            int nextIndex = _currentIndex + 1;
            if (nextIndex >= _panels.Count) return false;
            AnimateToPanel(nextIndex);
            return true;
        }

        /// <summary>
        /// Navigate to the previous panel.
        /// </summary>
        private bool ShowPrevPanel()
        {
            int prevIndex = _currentIndex - 1;
            // On the first page nothing moves, but true is still returned.
            if (prevIndex < 0) return true; // Stay on first panel
            AnimateToPanel(prevIndex);
            return true;
        }

        public bool NeverShowAgain
        {
            get { return _neverShowAgain; }
        }

        public void Complete()
        {
            if (ButtonClick != null)
                ButtonClick("done");
        }

        public void SkipTutorial()
        {
            AnimateCancel();
        }

        private void AnimateCancel()
        {
            if (_isAnimating) return;
            _isAnimating = true;

            var clockSlideOut = ((System.Windows.Media.Animation.Storyboard)this.FindResource("CancelSlideOut")).Clone();
            clockSlideOut.Completed += (s, e) =>
            {
                // The flag is cleared before subscribers hear "skip", so the page is idle when
                // they react.
                _isAnimating = false;
                if (ButtonClick != null)
                    ButtonClick("skip");
            };
            clockSlideOut.Begin(this);
        }

        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Controls.Button button = sender as System.Windows.Controls.Button;
            String tag = button.Tag.ToString();
            this.RunCommand(tag);
        }

        private bool RunCommand(String s)
        {
            // Commands that arrive during an animation are dropped and report false.
            if (_isAnimating) return false;
            App.LogEntry("commands", "PostLoginSetupPage.RunCommand(" + s + ")");
            switch (s)
            {
                case "done":
                    this.Complete();
                    return true;
                case "skip":
                case "cancel":
                    this.SkipTutorial();
                    return true;
                case "prev":
                    if (!ShowPrevPanel()) return false;
                    return true;
                case "next":
                    // "next" on the last page completes the wizard instead of moving.
                    if (!ShowNextPanel()) this.Complete();
                    return true;
            }
            return false;
        }

        private void chkNeverShowAgain_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            _neverShowAgain = true;
        }

        private void chkNeverShowAgain_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            _neverShowAgain = false;
        }
    }
}
