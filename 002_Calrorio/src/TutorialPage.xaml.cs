/*
 * Runs a step-by-step tutorial by showing a sequence of pages, each wrapped in a TutorialPanel, in
 * a frame. Commands from buttons, hyperlinks and the embedded pages all go through RunCommand,
 * which lets the current panel handle a command first and only then treats "prev", "next" and
 * "done" itself. Stepping before the first page or past the last one is handled as "done", which
 * raises ButtonClick so the owner can close the tutorial.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Calrorio.Tutorials;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for TutorialPage.xaml
    /// </summary>
    public partial class TutorialPage : Page
    {
        #region Event Handling
        public delegate void ButtonClickDelegate(string strCommand);
        public event ButtonClickDelegate ButtonClick;
        #endregion

        /// <summary>
        /// List order is display order; ShowNextPanel and ShowPrevPanel walk it by index.
        /// </summary>
        List<TutorialPanel> Panels = new List<TutorialPanel>();
        /// <summary>
        /// Starts at 0, matching the ShowPanel(0) call in the constructor.
        /// </summary>
        int CurrentTutorialIndex;
        TutorialPanel CurrentTutorialPanel;

        public TutorialPage()
        {
            InitializeComponent();
            LoadPanels();
            ShowPanel(0);
        }

        public int PanelCount
        {
            get
            {
                return Panels.Count;
            }
        }

        /// <summary>
        /// Subscribing to the panel's event routes commands raised inside the embedded page back
        /// into RunCommand.
        /// </summary>
        private TutorialPanel AddPanel(Page page)
        {
            TutorialPanel t = new TutorialPanel(page);
            t.ButtonClick += new TutorialPanel.ButtonClickDelegate(ButtonClicked);
            Panels.Add(t);
            return t;
        }

        private void ButtonClicked (string strCommand)
        {
            this.RunCommand (strCommand);
        }

        private void LoadPanels()
        {
            AddPanel (new ComposeTutorialPage());

            AddPanel (new ChannelsTutorialPage());
        }

        /// <summary>
        /// The index is decremented before the check, e.g. on the first page it becomes -1 and
        /// false is returned, which RunCommand treats as "done".
        /// </summary>
        private bool ShowPrevPanel()
        {
            CurrentTutorialIndex--;
            if (CurrentTutorialIndex == -1)
            {
                return false;
            }

            this.ShowPanel(CurrentTutorialIndex);
            return true;
        }

        /// <summary>
        /// With the two pages loaded, "next" on index 1 makes it 2, which equals PanelCount, so
        /// false is returned.
        /// </summary>
        private bool ShowNextPanel()
        {
            CurrentTutorialIndex++;

            if (CurrentTutorialIndex >= PanelCount)
            {
                return false;
            }

            this.ShowPanel(CurrentTutorialIndex);
            return true;
        }

        private void ShowPanel(int nIndex)
        {
            CurrentTutorialPanel = Panels[nIndex];
            PageFrame.Navigate(CurrentTutorialPanel.TutorialPage);
        }

        #region Buttons

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            string s = (sender as Button).Tag.ToString();
            this.RunCommand (s);
        }

        /// <summary>
        /// Returns true when some handler took the command; the current panel is asked first, so an
        /// embedded page can handle "prev", "next" or "done" itself, and any other unhandled
        /// command returns false.
        /// </summary>
        private bool RunCommand(string s)
        {
            App.LogEntry("commands", "TutorialPage.RunCommand(" + s + ")");

            if (CurrentTutorialPanel.RunCommand (s))
            {
                return true;
            }

            switch(s)
            {
                case "done":
                {
                    if (ButtonClick != null)
                    {
                        ButtonClick(s);
                    }

                    break;
                }
                case "prev":
                {
                    // Leaving the tutorial through either end runs "done" recursively so the owner
                    // is notified in one place.
                    if (ShowPrevPanel() == false)
                    {
                        return RunCommand("done");
                    }

                    break;
                }
                case "next":
                {
                    if (ShowNextPanel() == false)
                    {
                        return RunCommand("done");
                    }
                    break;
                }
                default:
                {
                    return false;
                }
            }
            return true;
        }
        #endregion

        /// <summary>
        /// The hyperlink's Tag holds the command name and must be set.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            string s = (sender as System.Windows.Documents.Hyperlink).Tag.ToString();
            this.RunCommand(s);
        }
    }
}
