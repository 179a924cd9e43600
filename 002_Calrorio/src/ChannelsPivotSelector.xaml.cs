/*
 * Pivot header made of clickable TextBlocks. A click swaps the SelectedText and UnselectedText
 * styles and raises TextBlockClick with the clicked text as the command. SetCommand selects an
 * item by its text without raising the event, and SelectedTextBlock remembers which item to
 * unstyle next.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for ChannelsPivotSelector.xaml
    /// </summary>
    public partial class ChannelsPivotSelector : UserControl
    {
        TextBlock SelectedTextBlock;

        public delegate void TextBlockClickDelegate(ChannelsPivotSelector sender, string strCommand);
        public event TextBlockClickDelegate TextBlockClick;

        public ChannelsPivotSelector()
        {
            InitializeComponent(); 
        }

        private void TextBlock_Click(object sender, MouseButtonEventArgs e)
        {
            // Before anything has been selected, txtSubscriptions is treated as the selection, so
            // the first click clears its selected style.
            if (SelectedTextBlock == null)
            {
                SelectedTextBlock = this.txtSubscriptions;
            }

            TextBlock textblock = sender as TextBlock;

            SelectedTextBlock.Style = (Style)this.FindResource("UnselectedText");
            SelectedTextBlock = textblock; 

            textblock.Style = (Style)this.FindResource("SelectedText");
            string strCommand = textblock.Text;

            if(TextBlockClick != null)
            {
                TextBlockClick(this, strCommand);
            }
        }

        public void SetCommand(string strCommand)
        {
            // Every ButtonPanel child must be a TextBlock. If several share the text, all of them
            // get the selected style and the last one becomes SelectedTextBlock.
            foreach(TextBlock item in ButtonPanel.Children)
            {
                if (strCommand == item.Text)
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

  
    }
}
