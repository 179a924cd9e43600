using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;


namespace Calrorio
{
    /// <summary>
    /// Interaction logic for TextMenu.xaml
    /// </summary>
	public partial class TextMenu : UserControl
	{
        /// <summary>
        /// Holds the current submenu
        /// </summary>
        ListBox SelectedSubMenu;

        /// <summary>
        /// Definition of the SelectionChange Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="strSelection"></param>
        public delegate void SelectionChangedEventHandler(object sender, string strSelection);

        /// <summary>
        /// Declaration of the SelectionChange Event
        /// </summary>
        public event SelectionChangedEventHandler SelectionChanged;

        /// <summary>
        /// Raises SelectionChanged with the block's Tag when it is non-empty, otherwise its Text,
        /// so a row can report a key other than its label. A menu with no subscriber throws here,
        /// so every host must subscribe before a row can be chosen.
        /// </summary>
        private void FireSelectionChangedEvent(TextBlock textblock)
        {
            string strSelected = textblock.Text;

            if(textblock.Tag != null && textblock.Tag.ToString().Length > 0)
            {
                strSelected = textblock.Tag.ToString();
            }

            if (SelectionChanged != null)
                SelectionChanged(textblock, strSelected);
            else
                throw new Exception("This needs to be handled or else the control has no value");
        }

        /// <summary>
        /// String containing the title of the menu
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
			 DependencyProperty.Register("Title", typeof(string), typeof(TextMenu));
			 /// <summary>
			 /// Bound by txtTitle in the XAML, so setting it changes the visible heading.
			 /// </summary>
			 public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Constructor of the control
        /// </summary>
        public TextMenu()
		{
			this.InitializeComponent();
		}

        /// <summary>
        /// Sets the active submenu and optionally shows it
        /// </summary>
        /// <param name="bShowSubmenu"></param>
        public void SetSubMenu(bool bShowSubmenu = true)
        {
            // Tag must be "Create", "Folders", "Contacts", "Settings" or "Feeds". Any other value
            // leaves SelectedSubMenu as it was, and a null Tag throws here.
            switch(this.Tag.ToString())
            {
                case "Create":
                    this.SelectedSubMenu = CreateSubmenuList;
                break;
                case "Folders":
                    this.SelectedSubMenu = FoldersSubmenuList;
                break;
                case "Contacts":
                    this.SelectedSubMenu = ContactsSubmenuList;
                break;
                case "Settings":
                    this.SelectedSubMenu = SettingsSubmenuList;
                break;
                case "Feeds":
                    this.SelectedSubMenu = FeedsSubmenuList;
                break;
            }

            // Passing false only picks the list for keyboard and hover handling and leaves it
            // collapsed, as the style sets it.
            if(bShowSubmenu)
                this.SelectedSubMenu.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Shows the text of the clicked text block
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MouseDownHandler(object sender, RoutedEventArgs e)
        {
            MessageBox.Show((sender as TextBlock).Text);
            e.Handled = true;
        }

        /// <summary>
        /// Selects the submenu item based on the key pressed
        /// </summary>
        /// <param name="e"></param>
        public void KeyPressed(KeyEventArgs e)
        {
            // Needs SetSubMenu to have run first, because every branch reads SelectedSubMenu. Keys
            // other than Left, Right and Return are ignored.
            switch (e.Key)
            {
                case (Key.Left):
                    {
                        // Selection stops at the first item instead of wrapping, and -1 (nothing
                        // selected) also stays put.
                        if (SelectedSubMenu.SelectedIndex > 0)
                        {
                            SelectedSubMenu.SelectedIndex--;
                        }
                        break;
                    }
                case (Key.Return):
                    {
                        // With nothing selected, SelectedItem is null and Enter reports nothing.
                        TextBlock block = SelectedSubMenu.SelectedItem as TextBlock;
                        if (block != null)
                            FireSelectionChangedEvent(block);
                        break;
                    }
                case (Key.Right):
                    {
                        // Stops at the last item; for a four-item list the highest index reached
                        // is 3.
                        if (SelectedSubMenu.SelectedIndex < SelectedSubMenu.Items.Count - 1)
                        {
                            SelectedSubMenu.SelectedIndex++;
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Empty handler attached to the PreviewKeyDown event of the submenu listboxes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            
        }

        /// <summary>
        /// handler called by the title block when the user clicks it
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtTitle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock block = sender as TextBlock;

            if (SelectedSubMenu.SelectedItem == block)
                FireSelectionChangedEvent(block);
            else
                SelectedSubMenu.SelectedItem = block;
        }

        /// <summary>
        /// Event handler called when the user clicks a submenu item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            FireSelectionChangedEvent(sender as TextBlock);
            // Marked handled so the click is not routed on to the ListBox or parent controls.
            e.Handled = true;
        }

        /// <summary>
        /// Event handler that sets the selected submenu item based on the mouse position.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textBlock_MouseEnter(object sender, MouseEventArgs e)
        {
            TextBlock block = sender as TextBlock;
            // Hovering moves the selection, so a later Enter reports the row under the mouse.
            SelectedSubMenu.SelectedItem = block;
        }

        /// <summary>
        /// Empty mouse leave handler.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textBlock_MouseLeave(object sender, MouseEventArgs e)
        {
        }
    }
}
