/*
 * Edits one TextFragment taken from the DataContext and turns button clicks, border clicks and
 * Ctrl+Left/Ctrl+Right into named commands. RunCommand is the single path for all of them. The
 * prev, next, accept, delete and direction commands go up to the owner through OnCommand, while
 * edit and accept switch the fragment between Edit and Display mode. Text typed into the inner
 * text box is passed on through OnTextChanged. The LostFocus handler returns the fragment to
 * Display mode once keyboard focus has left the control entirely.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

namespace SpeechLibrary
{
    /// <summary>
    /// Interaction logic for TextElementEditor.xaml
    /// </summary>
    public partial class TextElementEditor : UserControl
    {
        /// <summary>
        /// A dependency property, so XAML can bind to and style on compactness; it defaults to
        /// false.
        /// </summary>
        public static readonly DependencyProperty IsCompactProperty =
            DependencyProperty.Register("IsCompact", typeof(bool), typeof(TextElementEditor), new PropertyMetadata(false));

        public bool IsCompact
        {
            get { return (bool)GetValue(IsCompactProperty); }
            set { SetValue(IsCompactProperty, value); }
        }

        /// <summary>
        /// Reads and writes the inner text box directly rather than the fragment's Text.
        /// </summary>
        public string EditText
        {
            get { return textBox.Text; }
            set { textBox.Text = value; }
        }

        public delegate void CommandEvent(string s);
        public event CommandEvent? OnCommand;

        public delegate void TextChangeEvent(string s);
        public event TextChangeEvent? OnTextChanged;

        public TextElementEditor()
        {
            InitializeComponent();
            this.PreviewKeyDown += TextElementEditor_PreviewKeyDown;
        }

        /// <summary>
        /// Handled in the preview (tunnelling) phase, so Ctrl+Left/Right reach this control before
        /// the text box, which would otherwise move the caret by a word; marking them handled stops
        /// that.
        /// </summary>
        private void TextElementEditor_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            EllaFen.MitarenLogger.LogEvent($"TextElementEditor.PreviewKeyDown: Key={e.Key}, Modifiers={Keyboard.Modifiers}");

            // Modifiers must equal Control exactly, so Ctrl+Shift+Left is left to the text box.
            if (e.Key == Key.Left && Keyboard.Modifiers == ModifierKeys.Control)
            {
                EllaFen.MitarenLogger.LogEvent("TextElementEditor.PreviewKeyDown: Ctrl+Left detected, firing prev command");
                e.Handled = true;
                RunCommand("prev");
            }
            else if (e.Key == Key.Right && Keyboard.Modifiers == ModifierKeys.Control)
            {
                EllaFen.MitarenLogger.LogEvent("TextElementEditor.PreviewKeyDown: Ctrl+Right detected, firing next command");
                e.Handled = true;
                RunCommand("next");
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The command name comes from the button's Tag; a null Tag gives a null command, which
            // matches no case below.
            string cmd = (sender as Button).Tag?.ToString();
            RunCommand(cmd);
        }

        private TextFragment GetTextFragment()
        {
            return (this.DataContext as TextFragment);
        }

        private void RunCommand(string cmd)
        {
            EllaFen.MitarenLogger.LogEvent("TextElementEditor.RunCommand: " + cmd);

            // Each case notifies the owner, changes the fragment's mode, or does both; unknown
            // commands fall through to the trailing log line.
            switch (cmd)
            {
                case "prev":
                case "next":
                    if (OnCommand != null)
                    {
                        OnCommand(cmd);
                    }

                    break;

                case "edit":
                    GetTextFragment().Mode = TextFragment.Modes.Edit;
                    textBox.Focus();
                    break;

                // Mode is set to Display before OnCommand fires, so handlers see the fragment
                // already out of edit mode.
                case "accept":
                    TextFragment? fragment = GetTextFragment();
                    if (fragment != null)
                    {
                        fragment.Mode = TextFragment.Modes.Display;
                    }

                    if (OnCommand != null)
                    {
                        OnCommand(cmd);
                    }

                    break;

                // Clears only the text box and returns before the trailing console line, unlike
                // every other case.
                case "redo":
                    textBox.Text = "";
                    return;

                case "delete":
                    if (OnCommand != null)
                    {
                        OnCommand(cmd);
                    }

                    break;

                case "up":
                case "down":
                case "left":
                case "right":
                    if (OnCommand != null)
                    {
                        OnCommand(cmd);
                    }
                    break;
            }

            Console.WriteLine("cmd:" + cmd + " data context: " + (this.DataContext as TextFragment)?.Text + " mode:" + (this.DataContext as TextFragment)?.Mode.ToString());
        }

        /// <summary>
        /// Clicking the display border enters edit mode and moves focus into the text box.
        /// </summary>
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            RunCommand("edit");
        }

        private void textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (OnTextChanged != null)
            {
                OnTextChanged(textBox.Text);
            }
        }

        /// <summary>
        /// LostFocus bubbles, so this also runs when focus moves between children inside this
        /// control, so it returns while keyboard focus is still inside.
        /// </summary>
        private void UserControl_LostFocus(object sender, RoutedEventArgs e)
        {
            if (IsKeyboardFocusWithin)
            {
                return;
            }

            TextFragment? fragment = GetTextFragment();
            if (fragment != null)
            {
                fragment.Mode = TextFragment.Modes.Display;
            }
        }
    }
}
