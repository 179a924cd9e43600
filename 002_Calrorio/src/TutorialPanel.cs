/*
 * Wraps one tutorial page, keeping typed references when it is a ComposeTutorialPage or
 * ChannelsTutorialPage. It lets those pages try commands through RunCommand and re-raises their
 * ButtonClick events as its own, so TutorialPage deals with one type.
 */
using System.Windows.Controls;
using Calrorio.Tutorials;

namespace Calrorio
{
    public class TutorialPanel
    {
        public Page TutorialPage { get; set; }

        /// <summary>
        /// Null unless the wrapped page is a ComposeTutorialPage; set once in the constructor.
        /// </summary>
        public ComposeTutorialPage ComposeTutorialPage;
        public ChannelsTutorialPage ChannelsTutorialPage;

        public delegate void ButtonClickDelegate(string strCommand);
        public event ButtonClickDelegate ButtonClick;


        /// <summary>
        /// ComposeTutorialPage is asked before ChannelsTutorialPage; false is returned when neither
        /// handles the command, or the page is of neither type.
        /// </summary>
        public bool RunCommand(string strCommand)
        {
            App.LogEntry("commands", "TutorialPanel.RunCommand(" + strCommand + ")");

            if ((ComposeTutorialPage != null) && ComposeTutorialPage.RunCommand(strCommand))
            {
                return true;
            }
            if ((ChannelsTutorialPage != null) && ChannelsTutorialPage.RunCommand(strCommand))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The as-casts leave a reference null when the page is not of that type, and only non-null
        /// pages get their ButtonClick forwarded.
        /// </summary>
        public TutorialPanel(Page page)
        {
            TutorialPage = page;

            ComposeTutorialPage = page as ComposeTutorialPage;
            if (ComposeTutorialPage != null)
            {
                ComposeTutorialPage.ButtonClick += new ComposeTutorialPage.ButtonClickDelegate(PanelButtonClick);
            }

            ChannelsTutorialPage = page as ChannelsTutorialPage;
            if (ChannelsTutorialPage != null)
            {
                ChannelsTutorialPage.ButtonClick += new ChannelsTutorialPage.ButtonClickDelegate(PanelButtonClick);
            }
        }

        /// <summary>
        /// Nothing is forwarded when no one has subscribed to this panel's ButtonClick.
        /// </summary>
        private void PanelButtonClick(string strCommand)
        {
            if (ButtonClick != null)
            {
                ButtonClick(strCommand);
            }
        }
    }
}
