/*
 * Holds one block of text as an ordered, observable list of TextFragment sentences for WPF
 * binding. Setting InputText splits the text into sentences and rebuilds the list, and OutputText
 * joins the fragments back together. Adding, removing, moving and clearing fragments each change
 * TextFragments and then raise notifications through OnPropertyChanged, which caps how deeply
 * notifications can nest. EditMode decides which of two views is shown, and it updates
 * FinalCutVisibility and ElementsListVisibility together. Re-entry flags stop removal, moves and
 * mode changes from being started again by their own notifications.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using EllaFen;

namespace SpeechLibrary
{
    public class Paragraph:INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field that only the EditMode setter writes, so the two visibility properties are
        /// always notified together with it.
        /// </summary>
        bool editMode;
        private bool isRemoving = false;
        /// <summary>
        /// Counts how many OnPropertyChanged calls are currently nested on this instance.
        /// </summary>
        private int propertyChangeDepth = 0;
        /// <summary>
        /// Once more than this many notifications are nested, any further ones are logged and
        /// dropped.
        /// </summary>
        private const int MAX_PROPERTY_CHANGE_DEPTH = 10;
        private bool isChangingMode = false;
        private bool isMovingElement = false;
        /// <summary>
        /// Reading returns the joined OutputText, not the text that was set, so spacing is
        /// normalised. For example, setting "Hi.   Bye" reads back as "Hi. Bye ".
        /// </summary>
        public string InputText {
            get {
                return OutputText;
            }
            set {
                // Null or empty input empties the paragraph and returns early, without the three
                // notifications below.
                if (string.IsNullOrEmpty(value)) {
                    Clear();
                    return;
                }
                // Splits only at a run of whitespace that follows '.', '!' or '?'. The lookbehind
                // keeps the punctuation with its sentence: "Hi there. How are you? Fine" becomes
                // "Hi there.", "How are you?" and "Fine". Trailing whitespace after the last mark
                // yields an empty piece, which the check below skips.
                string[] sentences  = System.Text.RegularExpressions.Regex.Split(value, @"(?<=[\.!\?])\s+");
                Clear();
                foreach (string sentence in sentences) {
                    if (!string.IsNullOrEmpty(sentence)) {
                        AddTextElement(sentence);
                    }
                }
                OnPropertyChanged("InputText");
                OnPropertyChanged("OutputText");
                OnPropertyChanged("TextFragments");
            }
        }
        /// <summary>
        /// Rebuilt on every read, and a space follows each fragment, including the last one. An
        /// empty list gives "".
        /// </summary>
        public string OutputText {
            get {
                StringBuilder sb = new StringBuilder();
                foreach (TextFragment e in TextFragments) {
                    sb.Append(e.Text + " ");
                }
                return sb.ToString();
            }
        }
        /// <summary>
        /// The setter does nothing if the value is unchanged or if a change is already under way.
        /// This means a handler that sets EditMode from inside these notifications cannot recurse.
        /// </summary>
        public bool EditMode {
            get => editMode;
            internal set {
                if (isChangingMode || editMode == value) {
                    MitarenLogger.LogEvent($"EditMode: Skipping change (isChangingMode={isChangingMode}, same value={editMode == value})");
                    return;
                }

                try {
                    isChangingMode = true;
                    MitarenLogger.LogEvent($"EditMode: Changing from {editMode} to {value}");
                    editMode = value;
                    OnPropertyChanged(nameof(EditMode));
                    OnPropertyChanged(nameof(ElementsListVisibility));
                    OnPropertyChanged(nameof(FinalCutVisibility));
                } finally {
                    isChangingMode = false;
                }
            }
        }
        /// <summary>
        /// Appends the text as a single fragment with no sentence splitting.
        /// </summary>
        public void AddTextElement(string text) {
            TextFragments.Add(new TextFragment() { Text = text });
            OnPropertyChanged("TextElements");
            OnPropertyChanged("OutputText");
           
        }
        public ObservableCollection<TextFragment> TextFragments {
            get; set;
        } = new ObservableCollection<TextFragment>();
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Increments the depth before invoking, so handlers that raise further notifications on
        /// this instance are counted. The finally block decrements it even if a handler throws,
        /// which keeps the counter balanced.
        /// </summary>
        public void OnPropertyChanged(string propertyName) {
            propertyChangeDepth++;
            if (propertyChangeDepth > MAX_PROPERTY_CHANGE_DEPTH) {
                MitarenLogger.LogEvent($"OnPropertyChanged: Recursion depth exceeded for '{propertyName}' - possible infinite loop!");
                propertyChangeDepth--;
                return;
            }
            try {
                if (PropertyChanged != null) {
                    PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
                }
            } finally {
                propertyChangeDepth--;
            }
        }


        /// <summary>
        /// Ignored while another removal is in progress. ObservableCollection.Remove returns false
        /// instead of throwing when the fragment is not in the list.
        /// </summary>
        internal void RemoveTextElement(TextFragment e) {
            if (isRemoving) {
                MitarenLogger.LogEvent($"RemoveTextElement: Re-entrant call detected, ignoring");
                return;
            }
            try {
                isRemoving = true;
                MitarenLogger.LogEvent($"RemoveTextElement: Removing '{e?.Text}' from TextFragments");
                TextFragments.Remove(e);
                OnPropertyChanged("TextElements");
                OnPropertyChanged("OutputText");
            } finally {
                isRemoving = false;
            }
        }
        /// <summary>
        /// Both indices are checked against the current Count, and out-of-range calls are logged
        /// and ignored. Move takes the item out at oldIndex and puts it back at newIndex: [A,B,C]
        /// with Move(0,2) becomes [B,C,A]. Exceptions from the move or from handlers are logged and
        /// not rethrown.
        /// </summary>
        internal void MoveTextElement(int oldIndex, int newIndex) {
            MitarenLogger.LogEvent($"MoveTextElement: START - oldIndex={oldIndex}, newIndex={newIndex}, count={TextFragments.Count}");
            if (isMovingElement) {
                MitarenLogger.LogEvent($"MoveTextElement: Re-entrant call detected, ignoring");
                return;
            }
            if (oldIndex < 0 || oldIndex >= TextFragments.Count ||
                newIndex < 0 || newIndex >= TextFragments.Count) {
                MitarenLogger.LogEvent($"MoveTextElement: Invalid indices - EXITING");
                return;
            }
            try {
                MitarenLogger.LogEvent($"MoveTextElement: Setting isMovingElement = true");
                isMovingElement = true;
                MitarenLogger.LogEvent($"MoveTextElement: About to call TextFragments.Move({oldIndex}, {newIndex})");
                TextFragments.Move(oldIndex, newIndex);
                MitarenLogger.LogEvent($"MoveTextElement: TextFragments.Move completed");
                MitarenLogger.LogEvent($"MoveTextElement: Calling OnPropertyChanged(TextElements)");
                OnPropertyChanged("TextElements");
                MitarenLogger.LogEvent($"MoveTextElement: Calling OnPropertyChanged(OutputText)");
                OnPropertyChanged("OutputText");
                MitarenLogger.LogEvent($"MoveTextElement: PropertyChanged notifications completed");
            } catch (Exception ex) {
                MitarenLogger.LogEvent($"MoveTextElement: Exception: {ex.Message}\n{ex.StackTrace}");
            } finally {
                MitarenLogger.LogEvent($"MoveTextElement: Setting isMovingElement = false");
                isMovingElement = false;
                MitarenLogger.LogEvent($"MoveTextElement: END - Exiting method");
            }
        }
        /// <summary>
        /// Empties the list without asking for confirmation; any confirmation belongs to the
        /// caller.
        /// </summary>
        public void Clear() {
            TextFragments.Clear();
            OnPropertyChanged("TextElements");
            OnPropertyChanged("OutputText");
        }
       
        /// <summary>
        /// Visible only in edit mode, the opposite of ElementsListVisibility, so exactly one of the
        /// two views shows.
        /// </summary>
        public Visibility FinalCutVisibility {
            get {
                if (EditMode) {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }
        public Visibility ElementsListVisibility {
            get {
                if (!EditMode) {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }
    }
}
