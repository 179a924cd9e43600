using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using EllaFen;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using System.Windows.Threading;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Speech.Recognition;
using System.Speech.Synthesis;
using Microsoft.Win32;

namespace SpeechLibrary
{
    /// <summary>
    /// Interaction logic for SpeechTextBox.xaml
    /// </summary>
    public partial class SpeechTextBox : UserControl, INotifyPropertyChanged
    {
        private bool _isSyncing = false;
        private int _pendingInsertGeneration;

        public SpeechTextBox()
        {
            InitializeComponent();

            double dExpandedHeight = ExpandedHeight;
            txtText.Height = dExpandedHeight > 0 ? dExpandedHeight : double.NaN;
            txtText.TextWrapping = TextWrapping.Wrap;
            txtText.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            txtText.AcceptsReturn = true;

            // Hook into text changes to push back to central data
            txtText.TextChanged += txtText_TextChanged;

            SetDefaults();

            Loaded += Tagger_Loaded;
            Unloaded += Tagger_Unloaded;
            LostFocus += Tagger_LostFocus;

            Mode = "list";
        }

        public event EventHandler ContentChanged;

        public event RoutedEventHandler SubcomponentLostFocus;
        public event RoutedEventHandler SubcomponentGotFocus;

        private void Tagger_LostFocus(object sender, RoutedEventArgs e)
        {
            Editing = false;

            if (SubcomponentLostFocus != null)
            {
                SubcomponentLostFocus(this, e);
            }
        }

        // Sync text editor events back to CentralData
        private void txtText_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only sync when we're in text-editor mode and not programmatically setting text
            if (!_isSyncing && txtText.Visibility == Visibility.Visible)
            {
                centralData = txtText.Text ?? "";
                lastKnownText = centralData;
                ContentChanged?.Invoke(this, EventArgs.Empty);
            }
            
            // Watermark visibility logic
            if (string.IsNullOrEmpty(centralData))
            {
                txtPlaceholder.Visibility = Visibility.Visible;
            }
            else
            {
                txtPlaceholder.Visibility = Visibility.Hidden;
            }
        }

        private void Tagger_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Listener.Stop();
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            Listener.OnLogEvent -= Listener_LogEvent;
            Listener.ModeChanged -= Listener_ModeChanged;
            Listener.CurrentTextChanged -= Listener_CurrentTextChanged;
            Listener.IntermediateTextChanged -= Listener_IntermediateTextChanged;
        }

        private void LogException(Exception ex)
        {
            Console.Write(ex.ToString());
        }
        public static Listener Listener
        {
            get { return SpeechRecogntionPage.Listener; }
        }

        //-------------

        private void Tagger_Loaded(object sender, RoutedEventArgs e)
        {
#if DEBUG
            MitarenLogger.LogEvent("[SpeechTextBox] Tagger_Loaded called");
#endif
            Listener.CurrentText = "";

            // Delay event subscription until after we know speech is initialized
            Listener.OnLogEvent -= Listener_LogEvent;  // Remove first to avoid double subscription
            Listener.OnLogEvent += Listener_LogEvent;
            Listener.ModeChanged -= Listener_ModeChanged;
            Listener.ModeChanged += Listener_ModeChanged;
#if DEBUG
            MitarenLogger.LogEvent("[SpeechTextBox] Event subscriptions set up");
#endif

            Listener.CurrentTextChanged -= Listener_CurrentTextChanged;  // Remove first
            Listener.CurrentTextChanged += Listener_CurrentTextChanged;
            Listener.IntermediateTextChanged -= Listener_IntermediateTextChanged;  // Remove first
            Listener.IntermediateTextChanged += Listener_IntermediateTextChanged;

            DataContext = Listener;

            // Don't auto-start listening here - it will be called explicitly
            // after the form is fully initialized
            if (startListeningOnStartup)
            {
                Listener.Start();
            }
        }

        private void Listener_IntermediateTextChanged(string strText)
        {


            Dispatcher.Invoke(new Action(() =>
            {
                if (SpeechPanel.Visibility != Visibility.Visible)
                    return;

                SetFocus();

            }));
        }


        private void Listener_CurrentTextChanged(string strText)
        {
            Dispatcher.Invoke(new Action(() =>
                {                    
                    //control not visible so ignore it
                    if (SpeechPanel.Visibility != Visibility.Visible)
                        return;

                    if (string.IsNullOrEmpty(strText))
                        return;

                    if (Editing)
                    {
                        TextElementEditor.EditText += " " + strText;
                        CurrentTextFragment.Text = TextElementEditor.EditText;
                        return;
                    }

                    CurrentTextFragment = new TextFragment() { Text = strText, Mode = TextFragment.Modes.Display };


                    DoubleAnimation da = new DoubleAnimation(1, .34, new Duration(new TimeSpan(0, 0, 0, 0, 2000)));
                    TextElementEditor.BeginAnimation(OpacityProperty, da);

                    //wait 2000ms then add it to the list and scroll

                    int generation = _pendingInsertGeneration;
                    var timer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(2) };
                    timer.Tick += (s, e) =>
                    {
                        if (!string.IsNullOrEmpty(strText) && generation == _pendingInsertGeneration)
                        {
                            if (Text == DefaultTag)
                                Text = strText;
                            else
                            {
                            // Get current selection and caret position
                            int selectionStart = txtText.SelectionStart;
                            int selectionLength = txtText.SelectionLength;
                            int caretIndex = txtText.CaretIndex;

                            // Add spaces around the inserted text for better formatting
                            strText = " " + strText + " ";

                            // If there's a selection, replace it
                            if (selectionLength > 0)
                            {
                                string newText = txtText.Text.Remove(selectionStart, selectionLength)
                                                            .Insert(selectionStart, strText);
                                txtText.Text = newText;

                                // Restore the caret position
                                txtText.CaretIndex = caretIndex;
                            }
                            else
                            {
                                // Insert at cursor position
                                txtText.Text = txtText.Text.Insert(caretIndex, strText);

                                // Move cursor to end of the text
                                txtText.CaretIndex = txtText.Text.Length;
                            }
                        }

                        TextElementsCollection.AddTextElement(strText);
                            txtText.ScrollToEnd();
                        }

                        // Reset text
                        CurrentTextFragment = new TextFragment() { Text = "" };
                        timer.Stop();
                    };
                    timer.Start();

                    SetFocus();
                }));
        }

        private void Listener_ModeChanged(Listener.Mode mode)
        {

#if DEBUG
            MitarenLogger.LogEvent($"[SpeechTextBox] ModeChanged fired: {mode}");
#endif

            this.Dispatcher.Invoke(new Action(() =>
            {
#if DEBUG
                MitarenLogger.LogEvent($"[SpeechTextBox] Processing mode: {mode}");
#endif

                switch (mode)
                {
                    case Listener.Mode.NotListening:
                        txtMode.Text = "not listening";
                        txtModeAnimation.Visibility = Visibility.Hidden;
                        txtSpeechCommand.Text = "start";
                        MicrophoneBorder.Background = new SolidColorBrush(Color.FromArgb(188, 188, 188, 0));
                        break;

                    case Listener.Mode.Listening:
                        txtMode.Text = Listener.IsListeningText;
                        txtModeAnimation.Visibility = Visibility.Visible;
                        txtSpeechCommand.Text = "stop";
                        MicrophoneBorder.Background = new SolidColorBrush(Color.FromArgb(188, 134, 0, 0));
                        txtPlaceholder.Text = string.Empty;
                        break;

                    case Listener.Mode.Connecting:
                        txtMode.Text = "connecting...";
                        txtModeAnimation.Visibility = Visibility.Visible;
                        txtSpeechCommand.Text = "cancel";
                        MicrophoneBorder.Background = new SolidColorBrush(Color.FromArgb(188, 134, 0, 188));
                        break;

                    case Listener.Mode.Disconnecting:
                        txtMode.Text = "disconnecting...";
                        txtModeAnimation.Visibility = Visibility.Visible;
                        txtSpeechCommand.Text = "cancel";
                        MicrophoneBorder.Background = new SolidColorBrush(Color.FromArgb(188, 188, 0, 134));
                        break;

                    case Listener.Mode.Error:
                        break;
                }
            }));
        }

        private void Listener_LogEvent(string strEvent)
        {
            LogEntry("speech", strEvent);

            Dispatcher.Invoke(new Action(() =>
            {
                txtLog.Text = strEvent;
            }));
        }

        private void LogEntry(string source, string strEvent)
        {
            string newEntry = source + " : " + strEvent;

            Dispatcher.Invoke(new Action(() =>
            {

                txtLog.Text = newEntry;

            }));
            Console.WriteLine(newEntry);
        }

        //-------------
        public delegate void KeyDownEventHandler();
        public event KeyDownEventHandler KeyDown;

        public delegate void KeyUpEventHandler();
        public event KeyUpEventHandler KeyUp;


        public event PropertyChangedEventHandler PropertyChanged;

        private void txtText_KeyDown(object sender, KeyEventArgs e)
        {            
            if (KeyDown != null)
                KeyDown();
        }

        private void txtText_KeyUp(object sender, KeyEventArgs e)
        {
            // Processing of keyboard events for text vs placeholder
            if (Text.Length == 0)
            {
                txtText.Foreground = Brushes.Blue;
            }
            else
            {
                txtText.Foreground = Brushes.Black;
            }

            if (KeyUp != null)
                KeyUp();
           
        }
        
        public void SetFocus()
        {

            //give this componnet focus

            this.Focus();

            //find out which subcomponent has focus, if any

            UIElement elem = FocusManager.GetFocusedElement(this) as UIElement;
            if (elem == null) return;

            //set focus to the textbox if it doesnt already have it

            if (elem != txtText)
                txtText.Focus();

            txtText_GotFocus(null, null);
            
            //raise event

            if (SubcomponentGotFocus != null)
                SubcomponentGotFocus(this, null);
        }


        public double UnexpandedHeight
        {
            get { return unexpandedHeight; }
            set { unexpandedHeight = value; }
        }

        public double ExpandedHeight
        {
            get
            {
                // If expandedHeight is zero, return the actual height of the text box
                return (expandedHeight == 0) ? txtText.ActualHeight : expandedHeight;
            }
            set { expandedHeight = value; }
        }

        private void txtText_GotFocus(object sender, RoutedEventArgs e)
        {
            // Processing of keyboard events for text vs placeholder
            if (Text == DefaultTag)
            {
                txtText.Foreground = Brushes.Blue;
            }
            else
            {
                txtText.Foreground = Brushes.Black;
            }
            
        }

        public double unexpandedHeight = 340;
        public double expandedHeight;
        private string m_strDefaultTag;
        public double DefaultHeight;
        private double EditorHeight = 134;


        private void txtText_LostFocus(object sender, RoutedEventArgs e)
        {
            Text += CurrentText;
            _pendingInsertGeneration++;

            //on pad, a final speech text sometimes does not show up as default return or enter does not register as a leave text field

            if (!string.IsNullOrEmpty(Listener.IntermediateText))
                Text += " " + Listener.IntermediateText;

            Listener.Clear();

            if (Text == "")
            {
                Text = DefaultTag;

                txtText.Foreground = Brushes.Blue;
            }
            else
            {
                txtText.Foreground = Brushes.Black;
            }
            
            //Way to handle something when this is lost

            if (Editing)
                ShowEditor(false);

            //initial highlight

            txtText.FontSize = 22;
            txtText.Padding = new Thickness(0);

            txtText.BeginAnimation(HeightProperty, null);

            double dHeight = ExpandedHeight;
            if ((dHeight > 0) && (UnexpandedHeight > 0))
            {
                DoubleAnimation da = new DoubleAnimation(dHeight, UnexpandedHeight, new Duration(new TimeSpan(0, 0, 0, 0, 500)));
                txtText.BeginAnimation(HeightProperty, da);
            }


            txtText.ScrollToHome();

            //clear current text fragment

            CurrentTextFragment = new TextFragment() { Text = "" };

            if (Editor.Visibility == Visibility.Visible &&
                TextElementEditor.Visibility != Visibility.Visible)
            {
                RunCommand("done");
            }
        }

        public string HistoryListText
        {
            get
            {
                string text = string.Empty;
                foreach (object item in HistoryList.Items)
                    text += (item?.ToString()) + " ";

                return (text.Trim());
            }
        }

        internal void AddText(string strText)
        {
            TextElementsCollection.AddTextElement(strText);
            HistoryList.Items.Add(strText);            
            // Centrally register the item
            centralData += (string.IsNullOrEmpty(centralData) ? "" : "\n") + strText;
            lastKnownText = centralData; // Keep cache in sync

            txtText.Text = centralData;
            ContentChanged?.Invoke(this, EventArgs.Empty);
        }

        public string Text
        {
            get { return centralData ?? ""; }
            set
            {
                centralData = value ?? "";
                SyncAllComponentsFromCentral();
            }
        }

        public string DefaultTag
        {
            get { return m_strDefaultTag; }
            set { m_strDefaultTag = value; }
        }

        private void SetDefaults()
        {
            DefaultHeight = UnexpandedHeight;


        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            //the onscreen buttons need an enlarged button area to grab onto
            //the buttons are enlarged and a rectangle is placed behind them
            //I run the command here

            string strTag = (sender as Button).Tag.ToString();
            RunCommand(strTag);
        }

        public void RunCommand(string tag)
        {
            switch (tag)
            {
                case "undo":


                    if (txtText.Visibility == Visibility.Visible)
                        txtText.Undo();

                    Beep();

                    break;

                case "copy":

                    SyncToCentralData();
                    System.Windows.Clipboard.SetDataObject(centralData);
                    Beep();
                    break;

                case "cut":

                    SyncToCentralData();
                    System.Windows.Clipboard.SetDataObject(centralData);
                    Clear();
                    Beep();
                    break;

                case "paste":
                    string text = System.Windows.Clipboard.GetText();
                    if (!string.IsNullOrEmpty(text))
                    {
                        centralData = text;
                        SyncAllComponentsFromCentral();
                    }
                    Beep();
                    break;

                case "done":
                    Text = TextElementsCollection.Text;
                    ShowEditor(false);

                    break;
                case "clear":
                    Clear();
                    break;
                case "speech":

                    if (Listener.IsListening)
                    {
                        
                        LoseFocus();
                        Listener.Stop();
                    }
                    else
                    {
                        
                        Listener.Start();
                    }

                    Beep();
                    txtText.Focus();
                    break;

                case "editor":

                    TextElementsCollection.Text = Text;
                    ShowEditor();
                    break;
            }
        }

        private void Clear()
        {
            // Clear all panels simultaneously
            centralData = "";
            lastKnownText = "";
            HistoryList.Items.Clear();
            TextElementsCollection.Clear();
            txtText.Text = ""; 
            Listener.IntermediateText = Listener.CurrentText = "";
            CurrentTextFragment = new TextFragment() { Text = "" };
            Mode = "list"; // Reset to list mode

            ContentChanged?.Invoke(this, EventArgs.Empty);
        }

        private void Beep()
        {
            Console.Beep();
        }

        private void ShowEditor(bool show = true)
        {
            if (show)
            {
                Editor.Visibility = Visibility.Visible;

                EditorButton.Visibility = Visibility.Hidden;
                DoneButton.Visibility = Visibility.Visible;
            }
            else
            {

                DoubleAnimation da = new DoubleAnimation(ExpandedHeight, EditorHeight, new Duration(new TimeSpan(0, 0, 0, 0, 500)));
                da.Completed += Da_Completed;
                da.FillBehavior = FillBehavior.Stop;
                Editor.BeginAnimation(HeightProperty, da);

                //toggle editor and panel positions

                EditorButton.Visibility = Visibility.Visible;
                DoneButton.Visibility = Visibility.Hidden;

                txtText.ScrollToEnd();
            }
        }

        private void Da_Completed(object sender, EventArgs e)
        {
            if (DoneButton.Visibility == Visibility.Visible) return; // editor reopened during the animation
            Editor.Visibility = Visibility.Hidden;
        }

        public TextFragment CurrentTextFragment
        {
            get { return new TextFragment() { Text = CurrentText }; }
            set
            {
                if (value == null)
                    return;

                //don't touch this if the panel is not visible, to fix the bug
                //where Prev and Next buttons are enabled when they shouldnt be in the first place

                if (SpeechPanel.Visibility != System.Windows.Visibility.Visible)
                    return;

                TextFragment f = value;
                CurrentText = f.Text;

                this.TextElementEditor.DataContext = f;

                OnPropertyChanged("CurrentTextFragment");
            }
        }

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }


        public string IntermediateText
        {
            get
            {
                return intermediateText;
            }
            set
            {
                //ignore intermediate text if we're in text editor
                //this fixes weird problem where intermediate text scrolls up and down in it

                if (SpeechPanel.Visibility != System.Windows.Visibility.Visible)
                    return;

                intermediateText = value;
                OnPropertyChanged("IntermediateText");
            }
        }
        public string CurrentText
        {
            get { return currentText; }
            set
            {
                currentText = value;

                //whenever current text is updated, turn off editing

                Editing = false;

                OnPropertyChanged("CurrentText");
                OnPropertyChanged("CurrentTextFragment");
            }
        }

        private string intermediateText;
        private string currentText;

        public bool Editing;
        internal void LoseFocus()
        {
            // Manually trigger the lost focus logic so the sub-list pushes to Text
            txtText_LostFocus(null, null);                                                                                                                                                                                       
        }

        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            SpeechPanel.Visibility = System.Windows.Visibility.Visible;
        }

        private void UserControl_LostFocus(object sender, RoutedEventArgs e)
        {
            //this panel is lost focus as soon as speech is on automatically

            SpeechPanel.Visibility = System.Windows.Visibility.Hidden;
            
        }



        #region Properties
        public double MaxLength
        {
            get { return txtText.MaxLength; }
            set { txtText.MaxLength = (int)value; }
        }

        public System.Windows.TextAlignment TextAlignment
        {
            set 
            { 
                txtText.TextAlignment = value;
                txtPlaceholder.TextAlignment = value;
                txtPlaceholder.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            }
        }


        public int SelectionStart
        {
            get { return txtText.SelectionStart; }
            internal set { txtText.SelectionStart = value; }
        }

        public int SelectionLength
        {
            get { return txtText.SelectionLength; }
            internal set { txtText.SelectionLength = value; }
        }
        #endregion


        public void ClearLastKnownText()
        {
            lastKnownText = "";
            centralData = "";
        }


        // Public access to CentralData with syncing logic
        public string CentralData
        {
            get { return centralData; }
            set
            {
                centralData = value;
                SyncAllComponentsFromCentral();
            }
        }

        // Method to push data away from central storage to UI components
        private void SyncAllComponentsFromCentral()
        {
            string text = centralData ?? "";
            _isSyncing = true;  // Suppress TextChanged while we programmatically rewrite components

            // Update text editor
            txtText.Text = text;

            // Update Capture Tags
            TextElementsCollection.Text = text;

            // Update History List
            HistoryList.Items.Clear();
            if (!string.IsNullOrWhiteSpace(text))
            {
                string[] lines = text.Split(new[] { '\n' });
                foreach (var line in lines)
                {
                    if (!string.IsNullOrWhiteSpace(line.Trim()))
                        HistoryList.Items.Add(line.Trim());
                }
            }

            _isSyncing = false;
            lastKnownText = text;
            ContentChanged?.Invoke(this, EventArgs.Empty);
        }

        private string lastKnownText = "";
        private string centralData = "";
        private string mode;
        public string Mode
        {
            get { return mode; }
            internal set
            {
                mode = value;

                // Pull data up before switching so nothing is lost
                SyncToCentralData();

                switch (mode)
                {
                    case "tags":
                        TextElementsCollection.Visibility = Visibility.Visible;
                        HistoryListPanel.Visibility = Visibility.Collapsed;
                        txtText.Visibility = Visibility.Collapsed;
                        ShowEditor(true);

                        SyncAllComponentsFromCentral(); // Populate tags
                        break;

                    case "text":
                        ShowEditor(false);
                        Editor.Visibility = Visibility.Collapsed;
                        TextElementsCollection.Visibility = Visibility.Collapsed;
                        HistoryListPanel.Visibility = Visibility.Collapsed;
                        txtText.Visibility = Visibility.Visible;

                        SyncAllComponentsFromCentral(); // Populate text editor
                        txtText.Focus();
                        break;

                    case "list":
                        ShowEditor(false);
                        Editor.Visibility = Visibility.Collapsed;
                        TextElementsCollection.Visibility = Visibility.Collapsed;
                        txtText.Visibility = Visibility.Collapsed;
                        HistoryListPanel.Visibility = Visibility.Visible;

                        SyncAllComponentsFromCentral(); // Populate history list
                        if (HistoryList.Items.Count > 0)
                            HistoryList.ScrollIntoView(HistoryList.Items[HistoryList.Items.Count - 1]);
                        break;
                }
            }
        }


        // Extracts changes BACK from the components into CentralData
        private void SyncToCentralData()
        {
            string newData = "";

            // Check active components to see where text was last typed/edited
            if (txtText.Visibility == Visibility.Visible)
            {
                newData = txtText.Text ?? "";
            }
            else if (TextElementsCollection.Visibility == Visibility.Visible)
            {
                var fragments = TextElementsCollection.CurrentParagraph?.TextFragments;
                if (fragments != null)
                {
                    // Use LINQ to skip empty tags and join them
                    var cleanLines = fragments
                        .Select(f => f.Text)
                        .Where(t => !string.IsNullOrWhiteSpace(t));

                    newData = string.Join("\n", cleanLines);
                }
            }
            else if (HistoryListPanel.Visibility == Visibility.Visible)
            {
                List<string> items = new List<string>();
                foreach (var item in HistoryList.Items)
                {
                    if (item != null)
                        items.Add(item.ToString());
                }
                newData = string.Join("\n", items);
            }
            centralData = newData;
            lastKnownText = newData;
        }

        private void TextElementEditor_OnCommand(string s)
        {
#if DEBUG
            MitarenLogger.LogEvent($"SpeechTextBox.TextElementEditor_OnCommand: {s}");
#endif
            switch (s)
            {
                case "prev":
                    // Previous fragment button - navigate to the previous fragment in the current paragraph
                    NavigateToPreviousFragment();
                    break;

                case "next":
                    // Next fragment button - navigate to the next fragment in the current paragraph
                    NavigateToNextFragment();
                    break;

                case "accept":

                    Editing = false;

                    //clear it ... the currrent text fragment has to be the current autospeech text

                    CurrentTextFragment = new TextFragment() { Text = "", Mode = TextFragment.Modes.Display };

                    break;

                case "edit":

                    CurrentTextFragment.Mode = TextFragment.Modes.Edit;
                    Editing = true;

                    break;
            }

            Focus(); //focus inclusive..
        }


        private void NavigateToPreviousFragment()
        {
#if DEBUG
            MitarenLogger.LogEvent("SpeechTextBox.NavigateToPreviousFragment: START");
#endif
            if (CurrentTextFragment == null)
            {
#if DEBUG
                MitarenLogger.LogEvent("SpeechTextBox.NavigateToPreviousFragment: CurrentTextFragment is null");
#endif
                return;
            }

            var currentParagraph = TextElementsCollection.CurrentParagraph;
            if (currentParagraph == null)
            {
#if DEBUG
                MitarenLogger.LogEvent("SpeechTextBox.NavigateToPreviousFragment: Paragraph is null");
#endif
                return;
            }

            var index = currentParagraph.TextFragments.IndexOf(CurrentTextFragment);
#if DEBUG
            MitarenLogger.LogEvent($"SpeechTextBox.NavigateToPreviousFragment: Current index = {index}");
#endif

            // If not at the first fragment in current paragraph, go to previous fragment in same paragraph
            if (index > 0)
            {
                this.CurrentTextFragment = currentParagraph.TextFragments[index - 1];
                TextElementEditor.DataContext = CurrentTextFragment;
#if DEBUG
                MitarenLogger.LogEvent($"SpeechTextBox.NavigateToPreviousFragment: Moved to fragment: {CurrentTextFragment.Text}");
#endif
            }
            else
            {
#if DEBUG
                MitarenLogger.LogEvent("SpeechTextBox.NavigateToPreviousFragment: Already at first fragment");
#endif
            }
        }

        private void NavigateToNextFragment()
        {
#if DEBUG
            MitarenLogger.LogEvent("SpeechTextBox.NavigateToNextFragment: START");
#endif
            if (CurrentTextFragment == null)
            {
#if DEBUG
                MitarenLogger.LogEvent("SpeechTextBox.NavigateToNextFragment: CurrentTextFragment is null");
#endif
                return;
            }

            var currentParagraph = TextElementsCollection.CurrentParagraph;
            if (currentParagraph == null)
            {
#if DEBUG
                MitarenLogger.LogEvent("SpeechTextBox.NavigateToNextFragment: Paragraph is null");
#endif
                return;
            }

            var index = currentParagraph.TextFragments.IndexOf(CurrentTextFragment);
#if DEBUG
            MitarenLogger.LogEvent($"SpeechTextBox.NavigateToNextFragment: Current index = {index}");
#endif

            // If not at the last fragment in current paragraph, go to next fragment in same paragraph
            if (index >= 0 && index < currentParagraph.TextFragments.Count - 1)
            {
                this.CurrentTextFragment = currentParagraph.TextFragments[index + 1];
                TextElementEditor.DataContext = CurrentTextFragment;
#if DEBUG
                MitarenLogger.LogEvent($"SpeechTextBox.NavigateToNextFragment: Moved to fragment: {CurrentTextFragment.Text}");
#endif
            }
            else
            {
#if DEBUG
                MitarenLogger.LogEvent("SpeechTextBox.NavigateToNextFragment: Already at last fragment");
#endif
            }
        }

        private void ParagraphCollection_OnParagraphSelected(Paragraph s)
        {

        }

        private void TextElementsCollection_OnCommand(string s)
        {
            switch (s)
            {
                case "editor":

                    break;
            }
        }

        private void TextElementsCollection_OnElementSelected(TextFragment e)
        {
            CurrentTextFragment = e;

            DoubleAnimation da = new DoubleAnimation(.34, 1, new Duration(new TimeSpan(0, 0, 0, 0, 200)));
            TextElementEditor.BeginAnimation(OpacityProperty, da);

            if (CurrentTextFragment != null)
                CurrentTextFragment.Focus();
        }

        //-----------

        private void TextElementEditor_OnTextChanged(string s)
        {
            SyncToCentralData();
        }

        internal void StartListening()
        {
            startListeningOnStartup = true;
        }

        private bool startListeningOnStartup = false;

        internal void SelectAll()
        {
            txtText.SelectAll();
        }

        internal void SetOSKMode(string placeholder = "<press start to use speech recognition>")
        {
            txtText.Focus();

            txtPlaceholder.Text = placeholder;
            txtText_GotFocus(null, null);
        }

        internal void Commit()
        {
            LoseFocus();
            Listener.Stop();

        }

        internal void Expand()
        {
            double dHeight = ExpandedHeight;

            txtText.BeginAnimation(HeightProperty, null);

            if ((dHeight > 0) && (dHeight > UnexpandedHeight))
            {
                DoubleAnimation da = new DoubleAnimation(UnexpandedHeight, dHeight, new Duration(new TimeSpan(0, 0, 0, 0, 1834)));
                da.FillBehavior = FillBehavior.Stop;
                da.Completed += (s, e) =>
                {
                    // Once animation finishes, remove height restriction so panel grows with window                    
                    txtText.Height = double.NaN;
                };

                txtText.BeginAnimation(HeightProperty, da);
            }
            else
            {
                // If already large or ExpandedHeight is 0, just clear the restriction immediately
                txtText.Height = double.NaN;
            }

            txtText.Focus();
        }


        private void TextElementsCollection_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.IsFocused) return;

        }



        internal void Undo()
        {
            txtText.Undo();
        }
        private void ListItemTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null) return;

            var currentItem = textBox.DataContext;
            int index = HistoryList.Items.IndexOf(currentItem);

            if (index >= 0)
            {
                // If the text box content differs from the item in the collection
                if (textBox.Text != currentItem?.ToString())
                {
                    // Replace the item with the edited text
                    HistoryList.Items[index] = textBox.Text;

                    // (Standard behavior says user deletes via clicking 'X', so we just commit the text)
                    SyncToCentralData();
                }
            }
        }

// Remove button click handler
private void RemoveListItem_Click(object sender, RoutedEventArgs e)
{
    var button = sender as Button;
    var currentItem = button.DataContext; // The specific item associated with this button
    
    HistoryList.Items.Remove(currentItem);
    SyncToCentralData();
}
    }
}
