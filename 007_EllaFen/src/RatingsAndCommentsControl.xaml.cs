/*
 * A user control that collects a star rating, a comment, a category and report tags into the
 * RatingsAndCommentsData held in its DataContext, and switches between a submission form and a
 * confirmation form. Button clicks, text edits, rating changes and combo selections write into
 * that data object. UpdateStatus then rebuilds button states and confirmation panels from it.
 * RunCommand is the central path: it logs the command, applies any form or tag change, refreshes
 * status and raises CommandEvent for a host. Every handler expects DataContext to hold a
 * RatingsAndCommentsData, and only the category handler checks for null.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace EllaFen
{
    /// <summary>
    /// Interaction logic for RatingsAndCommentsControl.xaml
    /// </summary>
    public partial class RatingsAndCommentsControl : UserControl
    {
        public RatingsAndCommentsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The clicked button's Uid is used as the command name, so each button's Uid in the markup
        /// selects what RunCommand does.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            string command = (sender as Button).Uid;
            RunCommand(command);
        }

        /// <summary>
        /// Hosts receive the command name and an optional parameter; for "post" the parameter is
        /// the data object.
        /// </summary>
        public delegate void CommandEventHandler(string strCommand, object param = null);
        public event CommandEventHandler CommandEvent = null;

        /// <summary>
        /// Commands with no case in the switch, such as "update" and "refreshactivity", change
        /// nothing here but still refresh status and are forwarded through CommandEvent.
        /// </summary>
        public void RunCommand(string command, object param = null)
        {
            MitarenLogger.LogCommand("RatingsAndCommentsControl.RunCommand(" + command + ")");

            string strLog = "RatingsAndCommentsControl -> RunCommand : " + command;
            if (param != null)
                strLog += " param = " + param.ToString();
            MitarenBrowserLog.LogEntry(strLog);

            switch (command)
            {
                case "submit":
                    SubmissionForm.Visibility = Visibility.Collapsed;
                    ConfirmationForm.Visibility = Visibility.Visible;
                    break;

                case "back":
                    SubmissionForm.Visibility = Visibility.Visible;
                    ConfirmationForm.Visibility = Visibility.Collapsed;
                    break;

                // The caller's param is replaced, so a listener handling "post" receives the
                // filled-in RatingsAndCommentsData rather than the button.
                case "post":
                    param = _RatingsAndCommentsData;
                    break;

                case "attachmentoptions":
                    ShowAttachmentButtons();
                    break;

                // The param must be a Button whose Tag holds the tag text. AddTag ignores
                // duplicates.
                case "tag":
                    string tag = (param as Button).Tag.ToString();
                    _RatingsAndCommentsData.AddTag(tag);
                    break;

                case "removetag":
                    // For removal the tag text is taken from the button's DataContext, not from
                    // its Tag.
                    string strTag = (param as Button).DataContext.ToString();
                    _RatingsAndCommentsData.RemoveTag(strTag);
                    break;
            }

            // Status is refreshed before CommandEvent fires, so the panels already match the
            // change when a host handles it.
            UpdateStatus();

            CommandEvent?.Invoke(command, param);
        }

        private void UpdateStatus()
        {
            // Submit and post stay disabled until IsDirty finds at least one entered value.
            if (_RatingsAndCommentsData.IsDirty())
                SubmitCommentButton.IsEnabled = PostCommentButton.IsEnabled = true;
            else
                SubmitCommentButton.IsEnabled = PostCommentButton.IsEnabled = false;

            {
                // Once any tag is chosen, the report and tag-choice panels hide. They reappear
                // when the last tag is removed.
                if (_RatingsAndCommentsData.Tags.Count > 0)
                {
                    ReportPanel.Visibility = TagPanel.Visibility = Visibility.Collapsed;
                }
                else
                {
                    ReportPanel.Visibility = TagPanel.Visibility = Visibility.Visible;
                }

                RatingsConfirmation.RatingValue = _RatingsAndCommentsData.Stars;
                // For example, Stars 3 shows "3 stars" and makes the panel visible, while 0
                // collapses it.
                RatingText.Text = _RatingsAndCommentsData.Stars.ToString() + " stars";
                if (_RatingsAndCommentsData.Stars > 0)
                    RatingConfirmationPanel.Visibility = Visibility.Visible;
                else
                    RatingConfirmationPanel.Visibility = Visibility.Collapsed;

                CommentsText.Text = _RatingsAndCommentsData.Comments;
                if (_RatingsAndCommentsData.Comments != null && _RatingsAndCommentsData.Comments.Length > 1024)
                    CommentsText.FontSize = 12; // long comments get smaller text
                if (!string.IsNullOrEmpty(_RatingsAndCommentsData.Comments))
                    CommentsConfirmationPanel.Visibility = Visibility.Visible;
                else
                    CommentsConfirmationPanel.Visibility = Visibility.Collapsed;

                if (_RatingsAndCommentsData.Tags.Count > 0)
                {
                    // Only the first tag is shown on the confirmation form.
                    TagSelected.Text = _RatingsAndCommentsData.Tags[0];
                    TagsConfirmationPanel.Visibility = Visibility.Visible;
                }
                else
                {
                    TagSelected.Text = string.Empty;
                    TagsConfirmationPanel.Visibility = Visibility.Collapsed;
                }

                CategorySelected.Text = _RatingsAndCommentsData.Category;
                if (!string.IsNullOrEmpty(_RatingsAndCommentsData.Category))
                    CategoryConfirmationPanel.Visibility = Visibility.Visible;
                else
                    CategoryConfirmationPanel.Visibility = Visibility.Collapsed;


            }
        }

        private void Tile_Selected(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Reveals the attachment choices and hides the single attach button that opens them.
        /// </summary>
        public void ShowAttachmentButtons(bool bShow = true)
        {
            AttachmentButtons.Visibility = Visibility.Visible;
            AttachButton.Visibility = Visibility.Collapsed;
        }

        private void ReportContentButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            RunCommand("tag", button);
            // List<string> raises no change notifications, so the list is rebound through null to
            // make TagsList show the updated tags.
            TagsList.DataContext = null;
            TagsList.DataContext = _RatingsAndCommentsData.Tags;
        }

        /// <summary>
        /// Read from DataContext on every access; gives null when DataContext holds any other type.
        /// </summary>
        RatingsAndCommentsData _RatingsAndCommentsData
        {
            get
            {
                return DataContext as RatingsAndCommentsData;
            }
        }

        private void RemoveTagButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            RunCommand("removetag", button);
            TagsList.DataContext = null;
            TagsList.DataContext = _RatingsAndCommentsData.Tags;
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textbox = sender as TextBox;
            // Runs on every keystroke, so Comments always mirrors the text box.
            _RatingsAndCommentsData.Comments = textbox.Text;
            UpdateStatus();
        }

        private void RatingsControl_RatingChanged(int rating, EventArgs e)
        {
            _RatingsAndCommentsData.Stars = rating;
            UpdateStatus();
        }

        private void CategoryCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns early when no data object is attached yet.
            if (_RatingsAndCommentsData == null)
                return;
            // The combo's items are ComboBoxItems, and their Content text becomes the category.
            string strCategory = (CategoryCombo.SelectedValue as ComboBoxItem).Content.ToString();
            _RatingsAndCommentsData.Category = strCategory;

            UpdateStatus();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // "refreshactivity" has no case in RunCommand, so it only refreshes status and is
            // passed on to the host.
            RunCommand("refreshactivity");
        }
    }
}
