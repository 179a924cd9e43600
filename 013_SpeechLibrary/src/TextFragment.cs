/*
 * Holds one piece of text with a display mode and tells bindings when either changes. Setting Mode
 * raises PropertyChanged for Mode and for several visibility properties derived from it, then
 * raises ModeChanged. The XAML can switch between display and edit views from this one value.
 */
using System.Windows;
using System.ComponentModel;

namespace SpeechLibrary
{
    public class TextFragment : INotifyPropertyChanged
    {
        public enum Modes { Display = 0, Edit, Dirty }
        public delegate void ModeChangeEvent(Modes mode);

        Modes mode;
        string text;

        public event PropertyChangedEventHandler? PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event ModeChangeEvent? ModeChanged;

        // Non-static — per instance
        public Modes Mode
        {
            get { return mode; }
            set
            {
                // There is no equality check, so assigning the same mode still logs and raises
                // every notification.
                mode = value;
                System.Console.WriteLine("TextFragment -> Text: " + Text + " Mode:" + mode.ToString());
                OnPropertyChanged("Mode");
                OnPropertyChanged("ToolbarVisibility");
                OnPropertyChanged("EditVisibility");
                OnPropertyChanged("DisplayVisibility");
                if (ModeChanged != null) ModeChanged(mode);
            }
        }

        public string Text
        {
            get { return text; }
            set { text = value; OnPropertyChanged("Text"); }
        }

        public Visibility ToolbarVisibility { get { return Visibility.Visible; } }

        public Visibility TextVisibility
        {
            // Collapsed for null or empty text, so an empty fragment takes no space.
            get { return string.IsNullOrEmpty(Text) ? Visibility.Collapsed : Visibility.Visible; }
        }

        // Non-static per-instance visibility bindings
        public Visibility DirtyVisibility
        {
            get { return Mode == Modes.Dirty ? Visibility.Visible : Visibility.Collapsed; }
        }

        public Visibility DisplayVisibility
        {
            get { return Mode == Modes.Display ? Visibility.Visible : Visibility.Collapsed; }
        }

        public Visibility EditVisibility
        {
            get { return Mode == Modes.Edit ? Visibility.Visible : Visibility.Collapsed; }
        }

        public TextFragment()
        {
            // Assigning through the property raises notifications, but no handlers can be attached
            // yet inside the constructor.
            Mode = Modes.Display;
        }

        /// <summary>
        /// Only switches to Edit mode; moving keyboard focus is left to the view that reacts to the
        /// mode change.
        /// </summary>
        public void Focus()
        {
            Mode = Modes.Edit;
        }

        internal void Commit()
        {
            // Clears the text and leaves the mode as it is.
            Text = string.Empty;
        }
    }
}
