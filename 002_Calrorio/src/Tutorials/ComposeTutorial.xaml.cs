/*
 * Steps through a five-panel compose tutorial, showing one panel at a time in the order the
 * constructor registers them. CurrentTutorialIndex is the shared position that ShowNextPanel,
 * ShowPrevPanel and ShowPanel read and change. RunCommand is the entry point that maps "next" and
 * "prev" onto them. Generic buttons forward their Tag through ButtonClick. The tutorial's mock
 * controls (publish, recipients, share options, post and attachment tiles) each advance one step
 * directly through RunCommand("next").
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

namespace Calrorio.Tutorials
{
    /// <summary>
    /// Interaction logic for ComposeTutorial.xaml
    /// </summary>
    public partial class ComposeTutorialPage : Page
    {
        private int CurrentTutorialIndex = 0;
        private List<Panel> Panels = new List<Panel>();
        private Panel CurrentTutorialPanel;

        public ComposeTutorialPage()
        {
            InitializeComponent();
            // These five calls fix both the panel order and PanelCount.
            AddPanel(this.ComposePanel);
            AddPanel(this.AttachPanel);
            AddPanel(this.SharePanel);
            AddPanel(this.SendPanel);
            AddPanel(this.ReceivePanel);
            ShowPanel(0);
        }

        public int PanelCount
        {
            get { return Panels.Count; }
        }

        private void AddPanel(Panel p)
        {
            Panels.Add(p);
        }

        /// <summary>
        /// Pressing "prev" on the first panel beeps, keeps the index at 0 and still returns true,
        /// so RunCommand("prev") reports true even though nothing moved.
        /// </summary>
        private bool ShowPrevPanel()
        {
            CurrentTutorialIndex--;
            if (CurrentTutorialIndex < 0)
            {
                App.Beep("compose tutorial prev on first slide");
                CurrentTutorialIndex = 0;
                return true;
            }
            else
            {
                ShowPanel(CurrentTutorialIndex);
            }
            return true;
        }

        /// <summary>
        /// From the last panel (index 4) the index becomes 5, no panel changes and false is
        /// returned.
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
        /// Sets only the panel at nIndex to Visible and collapses the rest; nIndex must be a valid
        /// index into Panels.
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
        /// Buttons wired here carry their command in Tag, which is passed to ButtonClick
        /// subscribers rather than run on this page.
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
            App.LogEntry("commands", "ComposeTutorialPage.RunCommand(" + strCommand + ")");
            switch (strCommand)
            {
                case "next":
                    return ShowNextPanel();
                case "prev":
                    return ShowPrevPanel();
            }
            return false;
        }

        private void PublishChannelButton_Click(object sender, RoutedEventArgs e)
        {
            RunCommand("next");
        }

        private void SelectRecipientsButton_Click(object sender, RoutedEventArgs e)
        {
            RunCommand("next");
        }

        private void btnShareOptions_Click(object sender, RoutedEventArgs e)
        {
            RunCommand("next");
        }

        private void btnShareOptions_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void btnPost_Click(object sender, RoutedEventArgs e)
        {
            RunCommand("next");
        }

        /// <summary>
        /// Pressing the post control also advances on mouse-down, not only through btnPost_Click.
        /// </summary>
        private void btnPost_MouseDown(object sender, MouseButtonEventArgs e)
        {
            RunCommand("next");
        }

        /// <summary>
        /// The selected tile's tag is ignored, so any tile advances the tutorial one step.
        /// </summary>
        private void AttachmentOptions_TileSelected(string strButtonTag)
        {
            RunCommand("next");
        }
    }
}
