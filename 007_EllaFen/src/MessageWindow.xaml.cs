/*
 * Shows a modal message dialog that covers its owner window and returns the result of the button
 * that closed it. The short overloads lowercase the message and caption and use OK as the buttons.
 * The full overload builds the window, runs Setup, makes one button panel visible and blocks in
 * ShowDialog. Button_Click stores the choice in Result before closing, and the caller reads it
 * afterwards.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace EllaFen
{
    /// <summary>
    /// Interaction logic for MessageWindow.xaml
    /// </summary>
    public partial class MessageWindow : Window
    {
        /// <summary>
        /// Stays at its default, None, when the window is closed without a button, e.g. from the
        /// title bar.
        /// </summary>
        public MessageBoxResult Result;

        public MessageWindow()
        {
            InitializeComponent();
        }

        static public MessageBoxResult ShowMessageWindow( FrameworkElement e, string strMessage )
        {
            return ShowMessageWindow( e, strMessage, "" );
        }

        static public MessageBoxResult ShowMessageWindow( FrameworkElement e, string strMessage, string strCaption )
        {
            // Both strings must be non-null here, since ToLower runs before the try in the full
            // overload.
            return ShowMessageWindow( e, strMessage.ToLower(), strCaption.ToLower(), MessageBoxButton.OK );
        }

        /// <summary>
        /// Sizes and positions the dialog to cover its owner window exactly. The brief Topmost
        /// toggle brings the owner to the front. An element with no window leaves the dialog at its
        /// own size and place.
        /// </summary>
        private void Setup( FrameworkElement e )
        {
            Window w = Window.GetWindow( e );
            Owner = w;
            if( w != null )
            {
                w.Activate();
                w.Topmost = true;
                w.Topmost = false;

                WindowState = w.WindowState;
                Width = w.Width;
                Height = w.Height;
                // With the sizes just copied, the offsets are zero: an 800-high owner at Top 100
                // gives 100 + (800 - 800) / 2 = 100.
                Top = w.Top + ( w.Height - this.Height ) / 2;
                Left = w.Left + ( w.Width - this.Width ) / 2;
            }
            MessageBoxPanel.Visibility = Visibility.Visible;

            this.Topmost = true;
        }

        static public MessageBoxResult ShowMessageWindow( FrameworkElement e, string strMessage, string strCaption, MessageBoxButton buttons )
        {
            try
            {
                MessageWindow mw = new MessageWindow();
                mw.Setup( e );
                mw.txtMessage.Text = strMessage;
                mw.txtCaption.Text = strCaption;

                // Any other button set, such as YesNoCancel, returns Cancel without showing the
                // window.
                switch( buttons )
                {
                    case MessageBoxButton.OK:
                        mw.OKOnly.Visibility = Visibility.Visible; break;
                    case MessageBoxButton.OKCancel:
                        mw.OKCancel.Visibility = Visibility.Visible; break;
                    case MessageBoxButton.YesNo:
                        mw.YesNo.Visibility = Visibility.Visible; break;
                    default:
                        return MessageBoxResult.Cancel;
                }

                mw.ShowDialog();
                // Reached after the dialog closes. Any exception during setup or display also ends
                // in Cancel.
                mw.Topmost = false;
                return mw.Result;
            }
            catch( Exception exc )
            {
                return MessageBoxResult.Cancel;
            }
        }

        private void CopyMessage_Click( object sender, RoutedEventArgs e )
        {
            if( !string.IsNullOrEmpty( txtMessage.Text ) )
            {
                Clipboard.SetText( txtMessage.Text );
            }
        }

        private void Button_Click( object sender, RoutedEventArgs e )
        {
            // The choice comes from each button's caption, lowercased, so captions must read OK,
            // Cancel, Yes or No in any case; any other text yields None.
            string typ = ( sender as Button ).Content.ToString().ToLower();
            switch( typ )
            {
                case "ok":
                    Result = MessageBoxResult.OK;
                    break;
                case "cancel":
                    Result = MessageBoxResult.Cancel;
                    break;
                case "yes":
                    Result = MessageBoxResult.Yes;
                    break;
                case "no":
                    Result = MessageBoxResult.No;
                    break;
                default:
                    Result = MessageBoxResult.None;
                    break;
            }
            Close();
        }
    }
}
