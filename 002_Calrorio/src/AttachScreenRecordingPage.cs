using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using ScreenRecorderLibrary;

namespace Calrorio
{
    public partial class AttachScreenRecordingPage : Page, ScreenRecorderLibrary.IRecordingHostPage
    {
        /// <summary>
        /// Starts as the originating page. AttachFile repoints it at the re-targeted page so that
        /// later ShowItemsList calls act on that page.
        /// </summary>
        public ComposePackagePage PackagePage;

        ScreenRecordingWindow RecordingWindow;

        // True while waiting for the deferred new-Veam page to be built and attached.
        // Gates the window's auto-close timer so it doesn't dismiss the recording window prematurely.
        bool _deferredAttachPending = false;


        public AttachScreenRecordingPage(ComposePackagePage Page, bool screenshotMode = false)
        {
            PackagePage = Page;
            InitializeComponent();

            // The window may set Cancelled in its own constructor, so it is checked before Show.
            RecordingWindow = new ScreenRecordingWindow(this, screenshotMode);

            //  Was the Cancel button pushed on the window itself, without recording having started?
            if (RecordingWindow.Cancelled == true)
            {
                // When cancelled at once, no window is kept or shown.
                RecordingWindow = null;
                return;
            }

            RecordingWindow.Show();
        }

        void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Cancel();
        }

        /// <summary>
        /// Cancel was pushed in the recording window
        /// </summary>
        public void Cancel()
        {
            // Runs even when the Veam is closed. The null check only guards the call itself.
            PackagePage?.RestoreDraftWindow();
            if (IsLive(PackagePage))
            {
                PackagePage.ShowItemsList();
            }

            App.MainAppWindow?.Max();
        }

        /// <summary>
        /// IRecordingHostPage
        /// The recording file becomes the content of the Veam.
        /// </summary>
        public void AttachFile(string filePath, string description)
        {
            //  Normal path: the originating Veam is still open, attach into it exactly as before.
            PackagePage?.RestoreDraftWindow();
            // The page object can still be referenced after its Veam closes, so IsLive also checks
            // for a visible frame.
            if (IsLive(PackagePage))
            {
                PackagePage.AttachFile(filePath, description);
                return;
            }

            //  The originating Veam was closed while the recording was in progress.  Ask the user
            //  which Veam they would like to attach it to (or create a new one) instead of losing it.
            App.LogEvent("AttachScreenRecordingPage: originating veam was closed during recording; re-targeting the recording");

            List<OpenWindow> openVeams = GetOpenVeams();
            bool createNew;
            ComposePackagePage target = null;

            // With nothing open there is nothing to choose, so the picker is skipped.
            if (openVeams.Count == 0)
            {
                //  Nothing left to attach to, so go straight to a new Veam.
                createNew = true;
            }
            else
            {
                OpenWindow choice = PromptForVeam(openVeams);
                if (choice == null)
                {
                    //  User cancelled the picker; the recording file stays where it is.
                    App.LogEvent("AttachScreenRecordingPage: user cancelled the veam picker; recording left at " + filePath);
                    App.MainAppWindow?.Max();
                    return;
                }

                createNew = choice.IsCreateNewPlaceholder;
                if (createNew == false)
                {
                    // This can be null when the entry has no window or page. The check below then
                    // falls through to a new Veam.
                    target = choice.SlidingWindow?.PackagePage;
                }
            }

            // The picker is modal, so the chosen Veam may have closed while it was open. A dead
            // target is treated like "New Veam" rather than attached to.
            if (createNew == true || IsLive(target) == false)
            {
                //  Start a brand new Veam and attach the recording after a short delay,
                //  once the new page has been set up.
                ComposePackagePage newPage = App.MainAppWindow?.NewPackage("Multimedia");
                if (newPage == null)
                {
                    App.LogEvent("AttachScreenRecordingPage: could not create a new veam for the recording");
                    // The recording file is left where it is, and the main window is not maximised
                    // on this path.
                    return;
                }

                // This is set before the timer runs, and the flag keeps ShowItemsList from
                // switching the page during the delay.
                PackagePage = newPage;
                _deferredAttachPending = true;

                // A DispatcherTimer ticks on the UI thread. The 500 ms gives the new page time to
                // be set up before attaching.
                DispatcherTimer timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromMilliseconds(500);
                timer.Tick += (s, e) =>
                {
                    // Stopped on the first tick so the attach happens exactly once.
                    timer.Stop();
                    // Cleared before attaching, so ShowItemsList calls from here on go through.
                    _deferredAttachPending = false;
                    newPage.AttachFile(filePath, description);
                    newPage.ShowItemsList();
                };
                timer.Start();
            }
            else
            {
                //  Hand the recording to the chosen open Veam.
                PackagePage = target;
                target.AttachFile(filePath, description);
            }

            // On the new-Veam path this runs before the delayed attach has happened.
            App.MainAppWindow?.Max();
        }

        /// <summary>
        /// Returns the host page to its items list.
        /// IRecordingHostPage
        /// </summary>
        public void ShowItemsList()
        {
            //  A new Veam is being created and will be populated and switched to itself; don't
            //  disturb the recording window's close.
            if (_deferredAttachPending == true)
            {
                return;
            }

            //  Only the originating page may be switched back to its items list; if it is gone,
            //  whichever page AttachFile re-targeted is already in its correct state.
            if (IsLive(PackagePage))
            {
                PackagePage.ShowItemsList();
            }
        }


        /// <summary>
        /// True when the page still has a visible sliding frame window, i.e. its Veam has not been closed.
        /// </summary>
        static bool IsLive(ComposePackagePage page)
        {
            // Short-circuit order means a null page or frame is never dereferenced.
            return page != null &&
                page.m_SlidingFrameWindow != null &&
                page.m_SlidingFrameWindow.IsVisible;
        }


        /// <summary>
        /// Every Veam page still open, found by walking the open windows.
        /// </summary>
        static List<OpenWindow> GetOpenVeams()
        {
            List<OpenWindow> openVeams = new List<OpenWindow>();

            ComboBox combo = App.MainAppWindow?.OpenWindowCombo;
            if (combo == null)
            {
                return openVeams;
            }

            // The combo can hold entries that are not OpenWindow, plus the create-new placeholder.
            foreach (object item in combo.Items)
            {
                OpenWindow ow = item as OpenWindow;

                //  Skip anything that isn't an open window entry, and the placeholder.
                if (ow == null ||
                    ow.IsCreateNewPlaceholder == true)
                {
                    continue;
                }

                // Only Veams that are still visible are offered.
                if (IsLive(ow.SlidingWindow?.PackagePage))
                {
                    openVeams.Add(ow);
                }
            }

            return openVeams;
        }


        /// <summary>
        /// A small chooser: the open Veams plus a "New Veam" entry.
        /// Returns the chosen OpenWindow, or null if the user cancelled.
        /// </summary>
        static OpenWindow PromptForVeam(List<OpenWindow> openVeams)
        {
            // Copied so the caller's list is not modified.
            List<OpenWindow> entries = new List<OpenWindow>(openVeams);
            // Added last, so the existing Veams are listed first.
            entries.Add(new OpenWindow());   // no SlidingWindow -> "New Veam" placeholder

            ListBox list = new ListBox();
            list.Margin = new Thickness(20, 10, 20, 10);
            list.MinHeight = 70;
            list.MaxHeight = 260;
            list.Background = new SolidColorBrush(Color.FromRgb(15, 52, 96));
            list.Foreground = System.Windows.Media.Brushes.White;
            list.BorderThickness = new Thickness(0);
            list.FontSize = 15;

            foreach (OpenWindow ow in entries)
            {
                ListBoxItem item = new ListBoxItem();
                item.Content = ow.IsCreateNewPlaceholder ? "New Veam" : ow.Title;
                item.Tag = ow;
                item.Foreground = System.Windows.Media.Brushes.White;
                item.Padding = new Thickness(8, 6, 8, 6);
                list.Items.Add(item);
            }

            // The only caller passes a non-empty list, so pressing Attach without clicking picks
            // the first open Veam.
            list.SelectedIndex = 0;

            Button attach = new Button();
            attach.Content = "Attach";
            attach.Width = 110;
            attach.Height = 36;
            attach.Margin = new Thickness(6);
            attach.Background = new SolidColorBrush(Color.FromRgb(24, 52, 136));
            attach.Foreground = System.Windows.Media.Brushes.White;
            attach.IsDefault = true;

            Button cancel = new Button();
            cancel.Content = "Cancel";
            cancel.Width = 110;
            cancel.Height = 36;
            cancel.Margin = new Thickness(6);
            cancel.Background = new SolidColorBrush(Color.FromRgb(85, 0, 0));
            cancel.Foreground = System.Windows.Media.Brushes.White;
            cancel.IsCancel = true;

            StackPanel buttons = new StackPanel();
            buttons.Orientation = Orientation.Horizontal;
            buttons.HorizontalAlignment = HorizontalAlignment.Center;
            buttons.Margin = new Thickness(0, 0, 0, 16);
            buttons.Children.Add(attach);
            buttons.Children.Add(cancel);

            TextBlock message = new TextBlock();
            message.Text = "The veam you were recording for was closed.\nChoose where to attach the recording:";
            message.Foreground = System.Windows.Media.Brushes.White;
            message.FontSize = 16;
            message.TextAlignment = TextAlignment.Center;
            message.TextWrapping = TextWrapping.Wrap;
            message.Margin = new Thickness(20, 20, 20, 6);

            DockPanel panel = new DockPanel();
            panel.LastChildFill = true;
            DockPanel.SetDock(message, Dock.Top);
            DockPanel.SetDock(buttons, Dock.Bottom);
            panel.Children.Add(message);
            panel.Children.Add(buttons);
            panel.Children.Add(list);

            Window dlg = new Window();
            dlg.Title = "Attach Recording";
            dlg.Width = 460;
            dlg.SizeToContent = SizeToContent.Height;
            dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            dlg.ResizeMode = ResizeMode.NoResize;
            dlg.WindowStyle = WindowStyle.SingleBorderWindow;
            dlg.ShowInTaskbar = false;
            dlg.Topmost = true;
            dlg.Background = new SolidColorBrush(Color.FromRgb(22, 33, 62));
            dlg.Content = panel;

            bool confirmed = false;
            attach.Click += (s, e) => { confirmed = true; dlg.Close(); };
            cancel.Click += (s, e) => { confirmed = false; dlg.Close(); };
            // A double-click anywhere in the list confirms whatever is currently selected.
            list.MouseDoubleClick += (s, e) => { confirmed = true; dlg.Close(); };

            // Closing from the title bar or with Escape leaves confirmed false, so the result is
            // null.
            dlg.ShowDialog();

            if (confirmed == false)
            {
                return null;
            }

            ListBoxItem chosen = list.SelectedItem as ListBoxItem;
            // The selection can be cleared, and a null result is then treated by the caller as a
            // cancel.
            return chosen?.Tag as OpenWindow;
        }
    }
}
