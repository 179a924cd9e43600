/*
 * Text menu that briefly highlights the clicked item and reports its text. A click gives the item
 * the SelectedText style, returns the previous item to UnselectedText and raises TextBlockClick.
 * It also starts a 500 ms timer whose tick puts the selected item back to UnselectedText.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Calrorio
{
    public partial class TopTextMenu : UserControl
    {
        DispatcherTimer Timer = new DispatcherTimer();
        public TopTextMenu()
        {
            InitializeComponent();           
        }
        public delegate void TextBlockClickDelegate(string strCommand);
        public event TextBlockClickDelegate TextBlockClick;

        /// <summary>
        /// Last clicked item. It is null before the first click, when txtAbout is reset instead.
        /// </summary>
        TextBlock SelectedTextBlock; 

        private void TextBlock_Click(object sender, MouseButtonEventArgs e)
        {
            if (SelectedTextBlock == null)
            {
                SelectedTextBlock = txtAbout;
            }
            SelectedTextBlock.Style = (Style)FindResource("UnselectedText");
            TextBlock current = (sender as TextBlock);
            SelectedTextBlock = current;
            current.Style = (Style)FindResource("SelectedText");
            StartTimer();
            // The displayed text is the command sent to handlers.
            string selected = current.Text;
            if (TextBlockClick != null)
            {
                TextBlockClick(selected);
            }
        }
        private void StartTimer()
        {
            Timer.Tick += new EventHandler(Timer_Tick);
            Timer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            Timer.Start();
        }
        private void Timer_Tick(object sender, EventArgs e)
        {
            // Stopping on the first tick makes the highlight a single 500 ms flash. The item stays
            // in SelectedTextBlock afterward; only its style changes.
            Timer.Stop();            
            if (SelectedTextBlock != null)
            {
                SelectedTextBlock.Style = (Style)FindResource("UnselectedText");
            }
        }
    }
}
