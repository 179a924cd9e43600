/*
 * Shows a paragraph's text fragments and turns mouse input on each item into events for the owner.
 * Clicking an item raises OnElementSelected, its close button raises OnElementDeleted, and tagged
 * buttons raise OnCommand with the lower-cased tag. The up and down buttons reorder fragments
 * themselves by calling MoveTextElement on the Paragraph in DataContext. Both moves are deferred
 * through the dispatcher at Background priority, and the two buttons share the isMoving flag.
 * Hovering an item swaps its border brush.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Media;

namespace SpeechLibrary
{
    /// <summary>
    /// Interaction logic for TextElementList.xaml
    /// </summary>
    public partial class TextElementList : UserControl
    {
        public delegate void ElementSelectedEvent(TextFragment e);
        public event ElementSelectedEvent? OnElementSelected;
        public event ElementSelectedEvent? OnElementDeleted;

        public delegate void CommandEvent(string se);
        public event CommandEvent? OnCommand;

        public TextElementList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clicks on any button inside the item bubble up here too. The source is therefore walked
        /// up the visual tree, and the item is selected only when no Button lies between the click
        /// and the border.
        /// </summary>
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Don't fire selection if clicking on the close button or its children
            EllaFen.MitarenLogger.LogEvent("Border_MouseDown: Checking if click is on close button");
            var originalSource = e.OriginalSource as DependencyObject;
            if (originalSource != null && FindAncestor<Button>(originalSource) != null)
            {
                EllaFen.MitarenLogger.LogEvent("Border_MouseDown: Click is on button, ignoring");
                return; // Let the button handle it
            }

            // The border's DataContext is the fragment bound to that item.
            TextFragment? te = (sender as Border).DataContext as TextFragment;
            EllaFen.MitarenLogger.LogEvent("Border_MouseDown: Firing OnElementSelected for fragment: " + te?.Text);
            if (te != null && OnElementSelected != null)
            {
                OnElementSelected(te);
            }
            // Marked handled so the click bubbles no further, even when there is no fragment or no
            // listener.
            e.Handled = true;
        }

        /// <summary>
        /// Walks at most 20 visual parents, starting with the node itself; an element nested deeper
        /// than that under a Button is treated as having no Button ancestor.
        /// </summary>
        private static T? FindAncestor<T>(DependencyObject? current) where T : DependencyObject
        {
            for (int i = 0; current != null && i < 20; i++)
            {
                if (current is T ancestor)
                    return ancestor;
                current = VisualTreeHelper.GetParent(current);
            }
            return null;
        }

        /// <summary>
        /// Hover feedback: the hovered item's border turns blue and goes back to white on leave.
        /// </summary>
        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as Border).BorderBrush = Brushes.Blue;
        }

        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Border).BorderBrush = Brushes.White;
        }

        /// <summary>
        /// Shared by UpButton_Click and DownButton_Click; it is set only inside the deferred
        /// callbacks and cleared in their finally blocks.
        /// </summary>
        private bool isMoving = false;

        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            EllaFen.MitarenLogger.LogEvent("UpButton_Click: START - Button clicked");

            if (isMoving)
            {
                EllaFen.MitarenLogger.LogEvent("UpButton_Click: Already moving, ignoring");
                return; // Prevent re-entrancy
            }

            EllaFen.MitarenLogger.LogEvent("UpButton_Click: Setting e.Handled = true");
            e.Handled = true;

            var button = sender as Button;
            EllaFen.MitarenLogger.LogEvent("UpButton_Click: Getting fragment from DataContext");
            var fragment = button?.DataContext as TextFragment;

            if (fragment == null)
            {
                EllaFen.MitarenLogger.LogEvent("UpButton_Click: Fragment is null");
                return;
            }

            EllaFen.MitarenLogger.LogEvent($"UpButton_Click: Fragment = '{fragment.Text}'");

            // Resolve the paragraph synchronously in the current stack frame; the index is looked up
            // inside the callback, so it reflects the list as it is when the move runs.
            var paragraph = this.DataContext as Paragraph;
            // Without a Paragraph there is nothing to move within, so nothing is queued.
            if (paragraph == null)
            {
                EllaFen.MitarenLogger.LogEvent("UpButton_Click: Paragraph is null");
                return;
            }

            // Deferred at Background priority, so the move runs after higher-priority dispatcher
            // work such as input and rendering; for a fragment at index 3 it calls
            // MoveTextElement(3, 2).
            this.Dispatcher.BeginInvoke(() =>
            {
                // Any exception from the lookup or the move is logged and swallowed, and the
                // finally block clears isMoving in every case.
                try
                {
                    EllaFen.MitarenLogger.LogEvent("UpButton_Click: BeginInvoke callback started");
                    isMoving = true;
                    int index = paragraph.TextFragments.IndexOf(fragment);
                    EllaFen.MitarenLogger.LogEvent($"UpButton_Click: Found at index {index}, total count = {paragraph.TextFragments.Count}");
                    EllaFen.MitarenLogger.LogEvent($"UpButton_Click: Calling MoveTextElement({index}, {index - 1})");
                    paragraph.MoveTextElement(index, index - 1);
                    EllaFen.MitarenLogger.LogEvent("UpButton_Click: MoveTextElement returned successfully");
                }
                catch (Exception ex)
                {
                    EllaFen.MitarenLogger.LogEvent($"UpButton_Click: Error: {ex.Message}\n{ex.StackTrace}");
                }
                finally
                {
                    EllaFen.MitarenLogger.LogEvent("UpButton_Click: Setting isMoving = false");
                    isMoving = false;
                    EllaFen.MitarenLogger.LogEvent("UpButton_Click: BeginInvoke callback completed");
                }
            }, System.Windows.Threading.DispatcherPriority.Background);
        }

        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            EllaFen.MitarenLogger.LogEvent("DownButton_Click: Button clicked");

            if (isMoving)
            {
                EllaFen.MitarenLogger.LogEvent("DownButton_Click: Already moving, ignoring");
                return; // Prevent re-entrancy
            }

            e.Handled = true;

            var button = sender as Button;
            var fragment = button?.DataContext as TextFragment;

            if (fragment == null)
            {
                EllaFen.MitarenLogger.LogEvent("DownButton_Click: Fragment is null");
                return;
            }

            // Unlike the up button, this reads the paragraph from DataContext when the callback
            // runs. It moves only for an index from 0 to Count-2, so the last item, or a fragment
            // no longer in the list, stays put; index 2 of 5 moves to 3.
            this.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    isMoving = true;

                    var paragraph = this.DataContext as Paragraph;
                    if (paragraph != null)
                    {
                        int index = paragraph.TextFragments.IndexOf(fragment);
                        EllaFen.MitarenLogger.LogEvent($"DownButton_Click: Found at index {index}");
                        if (index >= 0 && index < paragraph.TextFragments.Count - 1)
                        {
                            EllaFen.MitarenLogger.LogEvent($"DownButton_Click: Calling MoveTextElement({index}, {index + 1})");
                            paragraph.MoveTextElement(index, index + 1);
                            EllaFen.MitarenLogger.LogEvent("DownButton_Click: MoveTextElement returned");
                        }
                    }
                }
                catch (Exception ex)
                {
                    EllaFen.MitarenLogger.LogEvent($"DownButton_Click: Error: {ex.Message}");
                }
                finally
                {
                    isMoving = false;
                }
            }, System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Only reports the deletion; removing the fragment is left to the OnElementDeleted
        /// handler.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            var fragment = (sender as Button).DataContext as TextFragment;
            EllaFen.MitarenLogger.LogEvent("CloseButton_Click: Button clicked for fragment: " + fragment?.Text);
            if (fragment != null && OnElementDeleted != null)
            {
                EllaFen.MitarenLogger.LogEvent("CloseButton_Click: Firing OnElementDeleted event");
                OnElementDeleted(fragment);
            }
            e.Handled = true;
        }

        public void ScrollToBottom()
        {
            scrollViewer.ScrollToBottom();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The Tag is lower-cased before dispatch, so "Editor" and "editor" produce the same
            // command.
            string cmd = (sender as Button).Tag.ToString().ToLower();

            RunCommand(cmd);
        }

        private void RunCommand(string cmd)
        {
            // The editor case shares the default branch, so every command, known or not, is
            // forwarded unchanged through OnCommand.
            switch (cmd)
            {
                case "editor":
                default:
                    if (OnCommand != null)
                    {
                        OnCommand(cmd);
                    }
                    break;
            }
        }
    }
}
