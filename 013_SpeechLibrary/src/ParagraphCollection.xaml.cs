/*
 * Code-behind for a WPF control that lists Paragraph objects and keeps one of them as current. The
 * control's DataContext follows the current paragraph, while CollectionList is bound to the
 * Paragraphs collection. Clicks on a paragraph's border select it, and close clicks and element
 * selections are only passed out through the control's events. Commands from tagged buttons or
 * from the element list go through RunCommand. Element deletions are queued on the dispatcher and
 * guarded so that only one can be pending at a time.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using EllaFen;
namespace SpeechLibrary
{
    /// <summary>
    /// Interaction logic for ParagraphCollection.xaml
    /// </summary>
    public partial class ParagraphCollection : UserControl
    {
        public delegate void ElementSelectedEvent(TextFragment e);
        public delegate void ParagraphSelectedEvent(Paragraph s);
        public delegate void CommandEvent(string s);
        Paragraph currentParagraph;
        /// <summary>
        /// Set when a deletion is queued and cleared after it runs; delete events that arrive in
        /// between are dropped.
        /// </summary>
        private bool isDeletingElement;

        /// <summary>
        /// Swapping the DataContext rebinds the whole control to the new paragraph, and the view
        /// then scrolls to the end.
        /// </summary>
        public Paragraph CurrentParagraph { get => currentParagraph;
            set {
                currentParagraph = value;
                this.DataContext = value;
                scrollView.ScrollToBottom();
            }
        }


        public ParagraphCollection()
        {
            
            InitializeComponent();
            // Must come after InitializeComponent, because the CurrentParagraph setter uses
            // scrollView. The control starts with one empty paragraph that is also the current
            // one.
            CurrentParagraph = new Paragraph();
            Paragraphs = new ObservableCollection<Paragraph>();
            Paragraphs.Add(CurrentParagraph);
            CollectionList.DataContext = Paragraphs;
    
        }

        public ObservableCollection<Paragraph> Paragraphs {
            get; set;
        }
        public event ElementSelectedEvent OnElementSelected;
        public event ElementSelectedEvent OnElementDeleted;
        public event ParagraphSelectedEvent OnParagraphSelected;
        public event ParagraphSelectedEvent OnParagraphDeleted;
        public event CommandEvent OnCommand;
       
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Raises OnParagraphSelected before the current paragraph switches, so handlers still
            // see the old CurrentParagraph.
            Paragraph selected = (sender as Border).DataContext as Paragraph;
            OnParagraphSelected?.Invoke(selected);
            CurrentParagraph = selected;
        }

        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as Border).BorderBrush = Brushes.Blue;
        }

        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Border).BorderBrush = Brushes.White;
        }
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Only raises the event; removing the paragraph from Paragraphs is left to whoever
            // handles it.
            Paragraph selected = (sender as Button).DataContext as Paragraph;
            OnParagraphDeleted?.Invoke(selected);
        }
        /// <summary>
        /// Setting splits the value into sentences in the current paragraph, and getting returns
        /// the joined text with its trailing space.
        /// </summary>
        public string Text {
            set {
                CurrentParagraph.InputText = value;
            }
            get {
            return CurrentParagraph.OutputText;
            }
        }
        /// <summary>
        /// Adds the text as one fragment, unsplit, and scrolls so the new fragment is visible.
        /// </summary>
        public void AddTextElement(string text)
        {
            CurrentParagraph.AddTextElement(text);
            scrollView.ScrollToBottom();
        }

        private void TextElementList_OnElementSelected(TextFragment e)
        {
          
        }

        private void TextElementList_OnElementDeleted(TextFragment e)
        {
            // Prevent multiple rapid calls
            if (isDeletingElement) {
                MitarenLogger.LogEvent($"TextElementList_OnElementDeleted: Already deleting, ignoring");
                return;
            }

            isDeletingElement = true;

            // Removal is queued at Loaded priority, so it runs after the current event handler has
            // returned. The finally block releases the guard even when removal throws.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try {
                    MitarenLogger.LogEvent($"TextElementList_OnElementDeleted: About to remove '{e?.Text}'");
                    CurrentParagraph.RemoveTextElement(e);
                    MitarenLogger.LogEvent($"TextElementList_OnElementDeleted: Successfully removed '{e?.Text}'");
                } catch (Exception ex) {
                    MitarenLogger.LogEvent($"TextElementList_OnElementDeleted: Error: {ex.Message}\n{ex.StackTrace}");
                } finally {
                    isDeletingElement = false;
                }
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        private void TextElementList_OnCommand(string cmd)
        {
            RunCommand(cmd);
        }

        private void TextElementList_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            
        }




        private void Button_Click(object sender, RoutedEventArgs e) {
            // The Tag is lower-cased so that a button tagged "Delete" matches the "delete" case.
            string cmd = (sender as Button).Tag.ToString().ToLower();
            RunCommand(cmd);
        }
        /// <summary>
        /// "delete" asks for confirmation before clearing the current paragraph, and "editor"
        /// toggles EditMode. Other values need no local action. OnCommand is raised for every
        /// command afterwards, including when a delete is declined.
        /// </summary>
        public void RunCommand(string cmd) {
            switch (cmd) {
                case "delete": {
                        if (MessageBox.Show("Are you sure you want to delete this transcription?", "Clear?",
                            MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
                            CurrentParagraph.Clear();
                        }

                        break;
                    }
                case "editor": {
                        CurrentParagraph.EditMode = !CurrentParagraph.EditMode;
                        break;
                    }
                case "save": {
               
                   
                    break;
                    }
                default: {
                        break;
                    }
                }
            OnCommand?.Invoke(cmd);
            }
            private void ElementsList_OnElementSelected(TextFragment e)
        {
            OnElementSelected?.Invoke(e);
        }

        /// <summary>
        /// Clears the current paragraph directly, without the confirmation that the "delete"
        /// command shows.
        /// </summary>
        internal void Clear() {
            CurrentParagraph.Clear();
        }
    }
}
