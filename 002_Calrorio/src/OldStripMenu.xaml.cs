/*
 * Strip of buttons that marks the clicked one with a colour style chosen by its caption and
 * returns the previously marked button to the plain GlassButton style. It then passes the caption
 * on through ButtonClick.
 */
using System.Windows;
using System.Windows.Controls;

namespace Calrorio
{
    public partial class OldStripMenu : UserControl
    {
        /// <summary>
        /// Button currently shown as selected. It is null until the first click, when HomeButton is
        /// taken as the one to reset.
        /// </summary>
        Button SelectedButton;

        public OldStripMenu()
        {
            InitializeComponent();
        }
        public delegate void ButtonClickDelegate(string strCommand);
        public event ButtonClickDelegate ButtonClick;

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedButton == null)
            {
                SelectedButton = HomeButton;
            }
            // Resets the previous selection before the new one is styled. If the same button is
            // clicked twice, it is reset here and then restyled below.
            SelectedButton.Style = (Style)FindResource("GlassButton");
           // highlight the seledted button....
            Button btn = sender as Button;
            SelectedButton = btn;
            // The caption doubles as the command. A caption not matched below keeps the plain
            // style but is still raised to handlers.
            string strCommand = btn.Content.ToString();
            switch (strCommand)
            {
                case "compose":
                    btn.Style = (Style)FindResource("RedSelectedGlassButton");
                    break;
                case "compose2":
                    btn.Style = (Style)FindResource("RedSelectedGlassButton");
                    break;
                case "view":
                    btn.Style = (Style)FindResource("BlueSelectedGlassButton");
                    break;
                case "people":
                    btn.Style = (Style)FindResource("GoldSelectedGlassButton");
                    break;
                case "home":
                    btn.Style = (Style)FindResource("LimeSelectedGlassButton");
                    break;
                case "default":
                    App.Beep();
                    break;
            }
            // Handlers receive the caption string. With no subscriber, the click only changes
            // styles.
            if (ButtonClick != null)
            {
                ButtonClick(strCommand);
            }
        }
    }
}
