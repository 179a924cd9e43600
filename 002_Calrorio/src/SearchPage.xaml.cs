/*
 * Runs one query against Yahoo, Bing and Google, each in its own frame, and shows the page that
 * answers first. StartSearch escapes the terms, records StartTime and starts the three
 * navigations. Each Navigated handler switches to the results tab on the first answer, using the
 * shared Results flag. It then stamps that engine's label with the milliseconds elapsed since
 * StartTime. The Navigated handlers are attached once in the constructor, while the Navigating and
 * NavigationFailed handlers are attached again on each StartSearch call.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Calrorio
{
    public partial class SearchPage : Page
    {
        public string SearchTerms;

        /// <summary>
        /// Cleared by StartSearch and set by whichever engine answers first, so only that engine's
        /// tab is selected automatically.
        /// </summary>
        bool Results = false;

        /// <summary>
        /// Set only by StartSearch, so elapsed times are measured from the latest search.
        /// </summary>
        DateTime StartTime;
        DateTime DoneTime;

        public SearchPage(string strSearchTerms)
        {

            InitializeComponent();

            // Attached here rather than in StartSearch so that repeated searches do not add these
            // handlers again.
            this.GoogleFrame.Navigated += new System.Windows.Navigation.NavigatedEventHandler(GoogleFrame_Navigated);
            this.BingFrame.Navigated += new System.Windows.Navigation.NavigatedEventHandler(BingFrame_Navigated);
            this.YahooFrame.Navigated += new System.Windows.Navigation.NavigatedEventHandler(YahooFrame_Navigated);

            this.SearchTerms = strSearchTerms;
        }

        void YahooFrame_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // Navigations to content objects, such as the MessagePage shown on failure, carry no
            // Uri and are not counted as results.
            if (e.Uri == null)
            {
                return;
            }

            if (this.Results == false)
            {
                this.TopTab.SelectedItem = this.tabResults;
                this.ResultTabs.SelectedItem = this.tabYahoo;

                this.Results = true;
            }

            this.StopTextAnimation(txtYahoo);

        }

        void BingFrame_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            if (e.Uri == null)
            {
                return;
            }

            if (this.Results == false)
            {
                this.TopTab.SelectedItem = this.tabResults;
                this.ResultTabs.SelectedItem = this.tabBing;

                this.Results = true;
            }


            this.StopTextAnimation(txtBing);
        }

        void GoogleFrame_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            if (e.Uri == null)
            {
                return;
            }

            if (this.Results == false)
            {
                this.TopTab.SelectedItem = this.tabResults;
                // Only the Google handler disables the message tab on the first result.
                this.tabMessage.IsEnabled = false;

                this.ResultTabs.SelectedItem = this.tabGoogle;

                this.Results = true;
            }

            this.StopTextAnimation(txtGoogle);

        }

        void StartTextAnimation(TextBlock textblock)
        {
            textblock.Foreground = System.Windows.Media.Brushes.White;
        }

        /// <summary>
        /// Appends the elapsed time to the label text, for example " [1500 ms.]" after 1.5 seconds.
        /// A later navigation in the same frame appends another tag.
        /// </summary>
        void StopTextAnimation(TextBlock textblock)
        {
            this.DoneTime = System.DateTime.Now;

            TimeSpan ts = this.DoneTime - this.StartTime;

            int milliseconds = (int)ts.TotalMilliseconds;

            textblock.Text = textblock.Text + " [" + milliseconds.ToString() + " ms.]";

            textblock.Foreground = System.Windows.Media.Brushes.Yellow;
        }

        public void StartSearch()
        {
            this.StartSearch(this.SearchTerms);
        }

        public void StartSearch(string strSearchTerms)
        {
            App.LogEntry("commands", "SearchPage.StartSearch(" + strSearchTerms + ")");
                                     

            // The flag is reset before navigating so that the first answer of this search selects
            // its tab.
            this.Results = false;

            this.StartTime = DateTime.Now;

            this.txtMessage.Text = "Searching :" + strSearchTerms;

            this.TopTab.SelectedItem = this.tabMessage;

            // Escaping keeps spaces, '&' and '#' in the terms from breaking the query string. Null
            // terms become an empty query.
            string strQuery = Uri.EscapeDataString(strSearchTerms ?? string.Empty);

            // Start Yahoo first;

            this.YahooFrame.Navigating += new System.Windows.Navigation.NavigatingCancelEventHandler(SearchResultFrame_Navigating);
            // Only the Yahoo frame gets a failure handler, and the handlers are added again on
            // each call.
            this.YahooFrame.NavigationFailed += new System.Windows.Navigation.NavigationFailedEventHandler(SearchResult_NavigationFailed);
            this.YahooFrame.Navigate(new Uri("http://search.yahoo.com/search?p=" + strQuery));
            this.StartTextAnimation(this.txtYahoo);


            // Bing and Google are navigated before their Navigating handler is attached.
            this.BingFrame.Navigate(new Uri("http://www.bing.com/search?q=" + strQuery));
            this.BingFrame.Navigating += new System.Windows.Navigation.NavigatingCancelEventHandler(SearchResultFrame_Navigating);
            this.StartTextAnimation(this.txtBing);


            this.GoogleFrame.Navigate(new Uri("http://www.google.com/search?q=" + strQuery));
            this.GoogleFrame.Navigating += new System.Windows.Navigation.NavigatingCancelEventHandler(SearchResultFrame_Navigating);
            this.StartTextAnimation(this.txtGoogle);

        }

        /// <summary>
        /// Shows "Connection Failure ..." in the failing frame as a MessagePage and switches back
        /// to the message tab.
        /// </summary>
        void SearchResult_NavigationFailed(object sender, System.Windows.Navigation.NavigationFailedEventArgs e)
        {
            System.Windows.Controls.Frame frame = sender as System.Windows.Controls.Frame;

            if (sender is System.Windows.Controls.Frame)
            {
                this.txtMessage.Text = "Connection Failure ...";
            }

            else
            {
                this.txtMessage.Text = sender.ToString();
            }

            frame.Navigate(new MessagePage(this.txtMessage.Text));

            this.TopTab.SelectedItem = this.tabMessage;

            // Marking the failure handled stops WPF from raising the navigation exception.
            e.Handled = true;
        }

        void SearchResultFrame_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
        }
    }
}
