/*
 * Provides a pivot-style selector that shows one of two option panels, keeps a single highlighted
 * text entry, and reports user choices as command strings. Clicking a label highlights it and
 * raises TextBlockClick with the label text cut before any "(", while the refresh, close and
 * close-browser buttons raise the same event with fixed strings. SelectText lets the host
 * highlight an entry by command name without raising the event. The highlight is tracked in
 * SelectedTextBlock and switched by swapping the SelectedText and UnselectedText styles.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EllaFen
{
    public partial class BrowserOverlayPivotSelector : UserControl
    {        
        public enum Modes { BrowserOverlayOptions, ImagesLinksAndHeaders}

        /// <summary>
        /// The field starts at BrowserOverlayOptions, the enum's first value, but panels only
        /// change when the setter runs, so the initial visibility is whatever the markup sets.
        /// </summary>
        private Modes _Mode = default;
        public Modes Mode 
        {
            get 
            { 
                return _Mode; 
            }
            set
            {
                _Mode = value;

                // Each case shows one panel and collapses the other; assigning the current mode
                // again reapplies the same visibility.
                switch (_Mode)
                {
                    case Modes.BrowserOverlayOptions:
                        {
                            BrowserOverlayOptionsPanel.Visibility = Visibility.Visible;
                            ImagesLinksAndHeadersPanel.Visibility = Visibility.Collapsed;
                            break;
                        }

                    case Modes.ImagesLinksAndHeaders:
                        {
                            ImagesLinksAndHeadersPanel.Visibility = Visibility.Visible;
                            BrowserOverlayOptionsPanel.Visibility = Visibility.Collapsed;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Holds the currently highlighted block; SelectTextBlock compares against it and restyles
        /// it when the highlight moves.
        /// </summary>
        public TextBlock SelectedTextBlock;
        public delegate void TextBlockClickDelegate(BrowserOverlayPivotSelector sender, string strCommand);
        public event TextBlockClickDelegate TextBlockClick;

        public event EventHandler CloseButtonClicked;

        /// <summary>
        /// Programmatically select the overlay button whose label matches
        /// <paramref name="text"/> (case-insensitive).  Style-only — does not
        /// fire the click handler.
        /// </summary>
        public void SelectText(string text)
        {
            // Matching is on the lower-cased text, so "Favorites" becomes "favorites" and
            // highlights txtFavorites; both "a.i." and "a.i. insights" map to txtAIInsights, and a
            // null text throws.
            switch (text.ToLower())
            {
                case "welcome": SelectTextBlock(txtWelcome); break;
                case "favorite":
                case "favorites": SelectTextBlock(txtFavorites); break;
                case "history": SelectTextBlock(txtHistory); break;
                case "settings": SelectTextBlock(txtSettings); break;
                case "a.i. insights": SelectTextBlock(txtAIInsights); break;
                case "summary": SelectTextBlock(txtSummary); break;
                case "search": SelectTextBlock(txtSearch); break;
                case "directory": SelectTextBlock(txtDirectory); break;
                case "recommended": SelectTextBlock(txtRecommended); break;
                case "a.i.": SelectTextBlock(txtAIInsights); break;
                case "activity":
                case "refreshactivity": SelectTextBlock(txtActivity); break;
                case "news": SelectTextBlock(txtNews); break;
                case "video": SelectTextBlock(txtVideo); break;
                case "games": SelectTextBlock(txtGames); break;
                // Commands that aren't selectable buttons are ignored.
                case "refresh":
                case "clearurl":
                case "pasteurl":
                case "searchmic":
                case "close":
                case "go":
                case "deletefavorite":
                case "opensearchtabs":
                case "openurlnewwindow":
                case "closebrowser":
                    break;
                default:
                    // Any string not listed, including one with different spacing, ends here and
                    // shows a modal message box instead of throwing.
                    System.Windows.MessageBox.Show("invalid textblock:" + text);
                    break;
            }
        }

        public BrowserOverlayPivotSelector()
        {
            InitializeComponent();
        }

        private void TextBlock_Click(object sender, MouseButtonEventArgs e)
        {
            // On the first click a default block is chosen by Mode so SelectTextBlock has a
            // previous block to restyle as unselected.
            if (SelectedTextBlock == null)
            {
                if (Mode == Modes.BrowserOverlayOptions)
                    SelectedTextBlock = txtRecommended;
                else
                    SelectedTextBlock = txtDetails;
            }

            TextBlock block = sender as TextBlock;

            SelectTextBlock(block);

            string strText = block.Text;
            // A label such as "News (12)" is cut to "News " before the first "(", keeping the
            // trailing space.
            if (strText.Contains("("))
                strText = strText.Substring(0, strText.IndexOf("("));

            if (TextBlockClick != null)
                TextBlockClick(this, strText);             
        }

        private void SelectTextBlock (TextBlock block)
        {
            try
            {
                // Clicking the already highlighted block changes no styles.
                if (SelectedTextBlock == block)
                    return;

                if (SelectedTextBlock != null)
                    SelectedTextBlock.Style = (Style)FindResource("UnselectedText");

                SelectedTextBlock = block;

                // FindResource looks the style key up through this control, its ancestors and
                // application resources; any failure is caught below and ignored.
                block.Style = (Style)FindResource("SelectedText");
            }
            catch (Exception ex)
            {

            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Collapses the drop-down and swaps the toggle buttons so the show button is the one
        /// visible.
        /// </summary>
        public void CloseOptionsDropDown()
        {
            OptionsDropDown.Visibility = Visibility.Collapsed;
            ShowOptionsButton.Visibility = Visibility.Visible;
            HideOptionsButton.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// These buttons report through TextBlockClick rather than CloseButtonClicked; their
        /// strings match the ignored cases in SelectText, so passing them back there changes no
        /// highlight.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
             TextBlockClick?.Invoke(this, "close");
        }

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            TextBlockClick?.Invoke(this, "refresh");
        }

        private void CloseBrowserButton_Click(object sender, RoutedEventArgs e)
        {
            TextBlockClick?.Invoke(this, "closebrowser");
        }
    }
}
