using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace EllaFen
{
    /// <summary>
    /// One suggestion: the text shown and put in the box, and further words it is found by.
    /// </summary>
    public class AutoCompleteEntry
    {
        public string DisplayName { get; }
        public string[] KeywordStrings { get; }

        public AutoCompleteEntry(string name, string[] keywordStrings)
        {
            DisplayName = name;
            KeywordStrings = keywordStrings ?? new string[0];
        }

        public bool Matches(string text)
        {
            return string.IsNullOrEmpty(text)
                || DisplayName.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0
                || KeywordStrings.Any(k => k.StartsWith(text, StringComparison.OrdinalIgnoreCase));
        }

        public override string ToString()
        {
            return DisplayName;
        }
    }

    /// <summary>
    /// A text box whose drop-down offers the entries matching what is typed; picking one puts it in
    /// the box.
    /// </summary>
    public class AutoCompleteTextBox : UserControl
    {
        public TextBox textBox = new TextBox();
        readonly ListBox suggestions = new ListBox { MaxHeight = 200 };
        readonly Popup popup = new Popup { StaysOpen = false };
        readonly List<AutoCompleteEntry> entries = new List<AutoCompleteEntry>();
        bool picking;

        public event EventHandler TextChangedEvent;

        public AutoCompleteTextBox()
        {
            Grid grid = new Grid();
            grid.Children.Add(textBox);
            popup.PlacementTarget = textBox;
            popup.Child = suggestions;
            grid.Children.Add(popup);
            Content = grid;

            textBox.TextChanged += (s, e) =>
            {
                TextChangedEvent?.Invoke(this, EventArgs.Empty);
                if (!picking && textBox.IsKeyboardFocused)
                    ShowMatches(textBox.Text);
            };
            textBox.PreviewKeyDown += (s, e) =>
            {
                if (e.Key == Key.Down && popup.IsOpen && suggestions.Items.Count > 0)
                {
                    suggestions.SelectedIndex = 0;
                    (suggestions.ItemContainerGenerator.ContainerFromIndex(0) as UIElement)?.Focus();
                    e.Handled = true;
                }
                else if (e.Key == Key.Escape)
                    popup.IsOpen = false;
            };
            suggestions.MouseUp += (s, e) => Pick();
            suggestions.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Return)
                    Pick();
            };
        }

        public string Text
        {
            get { return textBox.Text; }
            set { textBox.Text = value; }
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (e.NewFocus == this)
                textBox.Focus();
        }

        public void AddItem(AutoCompleteEntry entry)
        {
            if (!entries.Any(x => string.Equals(x.DisplayName, entry.DisplayName, StringComparison.OrdinalIgnoreCase)))
                entries.Add(entry);
        }

        public void ClearItems()
        {
            entries.Clear();
        }

        /// <summary>
        /// Opens the drop-down with every entry.
        /// </summary>
        public void ShowDropDown()
        {
            ShowMatches(null);
        }

        void ShowMatches(string text)
        {
            List<AutoCompleteEntry> matches = entries.Where(x => x.Matches(text)).ToList();
            suggestions.ItemsSource = matches;
            popup.MinWidth = textBox.ActualWidth;
            popup.IsOpen = matches.Count > 0;
        }

        void Pick()
        {
            AutoCompleteEntry entry = suggestions.SelectedItem as AutoCompleteEntry;
            if (entry == null)
                return;
            picking = true;
            textBox.Text = entry.DisplayName;
            textBox.CaretIndex = textBox.Text.Length;
            picking = false;
            popup.IsOpen = false;
            textBox.Focus();
        }
    }
}
