/*
 * A strip of clickable text labels that selects one pivot command at a time and reports it through
 * TextBlockClick. Labels may carry a count suffix such as "(3)", which is cut off before commands
 * are compared or raised. "email" is sent straight to the main window's command runner without
 * changing the selection. SetCommand selects a label from code by matching text, and the option
 * buttons toggle a drop-down and forward actions to the folder page.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Input;

using System.Windows.Media.Animation;


namespace Calrorio
{
    /// <summary>
    /// Interaction logic for PackagesPivotSelector.xaml
    /// </summary>
    public partial class PackagesPivotSelector : UserControl
    {
        public delegate void TextBlockClickDelegate(PackagesPivotSelector sender, string strCommand);
        bool m_bFilterViewed = false;
        public bool FilterViewed
        {
            get { return m_bFilterViewed; }
            set { m_bFilterViewed = value; }
        }
        /// <summary>
        /// The currently highlighted label; it stays null until the first click or SetCommand
        /// match.
        /// </summary>
        public TextBlock SelectedTextBlock;

        public event TextBlockClickDelegate TextBlockClick;

        public PackagesPivotSelector()
        {
            InitializeComponent();
        }

        private void TextBlock_Click(object sender, MouseButtonEventArgs e)
        {
            TextBlock buttonClicked = sender as TextBlock;
            string command = buttonClicked.Text;
            // "new (3)" becomes "new " here; the text is not trimmed, so a trailing space is kept
            // in the raised command.
            if (command.Contains("("))
            {
                command = command.Substring(0, command.IndexOf("("));
            }
            if (command == "email")
            {
                App.MainAppWindow.RunCommand("email", null);
                return;
            }
            // Before any selection, the recent label is treated as selected, so the first click
            // clears its highlight.
            if (this.SelectedTextBlock == null)
            {
                SelectedTextBlock = this.txtRecent;
            }
            SelectedTextBlock.Style = (Style)this.FindResource("UnselectedText");
            SelectedTextBlock = buttonClicked;
            buttonClicked.Style = (Style)this.FindResource("SelectedText");
            if (TextBlockClick != null)
            {
                TextBlockClick(this, command);
            }
        }

        public void SetCommand(string strCommand)
        {
            if (string.IsNullOrEmpty(strCommand))
                return;
            // Both the requested command and each label are cut at "(" and trimmed, so "new"
            // matches a label reading "new (3)".
            if (strCommand.Contains("("))
            {
                strCommand = strCommand.Substring(0, strCommand.IndexOf("(")).Trim();
            }
            try
            {
                // Every child is cast to TextBlock; any other element type throws, and the catch
                // reports it in a message box.
                foreach (TextBlock item in this.ButtonPanel.Children)
                {
                    string strText = item.Text;
                    if (strText.Contains("("))
                    {
                        strText = strText.Substring(0, strText.IndexOf("(")).Trim();
                    }
                    // If nothing matches, every label shows as unselected while SelectedTextBlock
                    // keeps its previous value.
                    if (strCommand == strText)
                    {
                        SelectedTextBlock = item;
                        item.Style = (Style)this.FindResource("SelectedText");
                    }
                    else
                    {
                        item.Style = (Style)this.FindResource("UnselectedText");
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("PackagesPivotSelector:SetCommand...err:" + ex.Message);
            }
        }
        private void MarkAllViewedButton_Click(object sender, RoutedEventArgs e)
        {
            App.FoldersPage.InFolderPage.MarkAllViewed();
        }

        private void ClearAllFlagsButton_Click(object sender, RoutedEventArgs e)
        {
            MessageWindow.ShowMessageWindow("clear all flags, not implemented yet");
        }

        private void HideOptionsButton_Click(object sender, RoutedEventArgs e)
        {
            ShowOptionsButton.Visibility = Visibility.Visible;
            HideOptionsButton.Visibility = Visibility.Hidden;
            OptionsDropDown.Visibility = Visibility.Hidden;
        }

        private void ShowOptionsButton_Click(object sender, RoutedEventArgs e)
        {
            ShowOptionsButton.Visibility = Visibility.Hidden;
            HideOptionsButton.Visibility = Visibility.Visible;
            OptionsDropDown.Visibility = Visibility.Visible;
        }

        private void CancelAllIncomingButton_Click(object sender, RoutedEventArgs e)
        {
            App.FoldersPage.InFolderPage.CancelAllIncoming();
        }
        public void UpdateFolderCounts(int nNew, int nFlagged, int nQueued)
        {
            // Only the new and flagged counts are shown; a zero count clears the suffix.
            this.txtNewCount.Text = GetFolderCountString(nNew);
            this.txtFlaggedCount.Text = GetFolderCountString(nFlagged);
        }
        public string GetFolderCountString(int i)
        {
            // Example: 5 gives "(5)"; zero or negative gives an empty string, so no brackets
            // appear.
            if (i > 0)
            {
                return "(" + i.ToString() + ")";
            }
            return string.Empty;
        }
    }
}
