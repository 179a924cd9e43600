/*
 * Shows a two-step channels tutorial in which one panel is visible at a time. The constructor
 * registers the panels in order. CurrentTutorialIndex tracks which panel is shown, and RunCommand
 * moves it forward or back on "next" and "prev", reporting whether a move happened. Buttons do not
 * navigate directly: each button's Tag is raised through ButtonClick for subscribers to handle.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Diagnostics;

namespace Calrorio.Tutorials
{
    /// <summary>
    /// Interaction logic for ChannelsTutorial.xaml
    /// </summary>
    public partial class ChannelsTutorialPage : Page
    {
        /// <summary>
        /// Index into Panels of the panel now shown; it starts at the first panel.
        /// </summary>
        private int CurrentTutorialIndex = 0;
        /// <summary>
        /// The order panels are added here is the order the tutorial steps through them.
        /// </summary>
        private List<Panel> Panels = new List<Panel>();
        private Panel CurrentTutorialPanel;

        public ChannelsTutorialPage()
        {
            InitializeComponent();
            AddPanel(this.SubscribePanel);
            AddPanel(this.PublishPanel);
            ShowPanel(0);
        }

        public int PanelCount { get { return Panels.Count; } }

        private void AddPanel(Panel p)
        {
            Panels.Add(p);
        }

        /// <summary>
        /// Stepping back from the first panel puts the index back to 0, beeps and returns false;
        /// otherwise the earlier panel is shown and true is returned.
        /// </summary>
        private bool ShowPrevPanel()
        {
            CurrentTutorialIndex--;
            if (CurrentTutorialIndex == -1)
            {
                CurrentTutorialIndex = 0;
                App.Beep("compose tutorial prev on first slide");
                return false;
            }
            else
            {
                ShowPanel(CurrentTutorialIndex);
            }
            return true;
        }

        /// <summary>
        /// Returns false once the index reaches PanelCount, and no other panel is shown; with two
        /// panels, "next" from index 1 makes the index 2 and returns false.
        /// </summary>
        private bool ShowNextPanel()
        {
            CurrentTutorialIndex++;
            if (CurrentTutorialIndex >= PanelCount)
            {
                return false;
            }
            else
            {
                ShowPanel(CurrentTutorialIndex);
            }
            return true;
        }

        /// <summary>
        /// Collapses every panel except the one at nIndex, so only one step is visible; nIndex must
        /// be a valid index into Panels.
        /// </summary>
        private void ShowPanel(int nIndex)
        {
            CurrentTutorialPanel = Panels[nIndex];
            for (int i = 0; i < PanelCount; i++)
            {
                if (i == nIndex)
                {
                    Panels[i].Visibility = Visibility.Visible;
                }
                else
                {
                    Panels[i].Visibility = Visibility.Collapsed;
                }
            }
        }

         public delegate void ButtonClickDelegate(String strCommand);

        public event ButtonClickDelegate ButtonClick;

        /// <summary>
        /// The tag is forwarded unchanged, and with no subscriber the click does nothing.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            String s = (sender as Button).Tag.ToString();
            if (ButtonClick != null)
                ButtonClick(s);
            return;
        }

        public bool RunCommand(String strCommand)
        {
            App.LogEntry("commands", "ChannelsTutorialPage.RunCommand(" + strCommand + ")");
            // Any command other than "next" or "prev" is logged and returns false.
            switch (strCommand)
            {
                case "next":
                    return ShowNextPanel();
                case "prev":
                    return ShowPrevPanel();
            }
            return false;
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://broadcast-info.example/broadcasters");
        }

    }
}
