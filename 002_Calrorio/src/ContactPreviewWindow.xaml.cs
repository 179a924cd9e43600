/*
 * Shows one shared pop-up that previews a contact beside the control it was requested from, fading
 * it in and hiding it again after a delay. PreviewContact binds the contact, places the window,
 * fades it in and starts the hide timer. The timer keeps postponing the fade-out while the pointer
 * is over the window or a fade is running. The Fading flag marks a running opacity animation, and
 * the fade-out's completion handler detaches the owner and hides the window, so the same instance
 * is reused for the next contact.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Input;



namespace Calrorio
{
    /// <summary>
    /// Interaction logic for ContactPreviewWindow.xaml
    /// </summary>
    public partial class ContactPreviewWindow : Window
    {

        private bool m_MouseOver;

        public ContactPreviewWindow()
        {
            InitializeComponent();
            this.MouseEnter += new MouseEventHandler(ContactPreviewWindow_MouseEnter);
            this.MouseLeave += new MouseEventHandler(ContactPreviewWindow_MouseLeave);
        }

        private void ContactPreviewWindow_MouseLeave(object sender, MouseEventArgs e)
        {
            this.m_MouseOver = false;
            // Leaving the window shortens the next timer wait to 300 ms, so the preview closes
            // soon after the pointer moves away instead of after a full second.
            this.HideTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);

        }

        void ContactPreviewWindow_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.m_MouseOver = true;

        }
       
        bool MouseIsOver()
        {
            return (this.m_MouseOver);
        }

        DispatcherTimer HideTimer = new DispatcherTimer();

        public void StartHideTimer()
        {
            this.HideTimer.Tick += new System.EventHandler(HideTimer_Tick);
            this.HideTimer.Interval = new System.TimeSpan(0, 0, 3);
            this.HideTimer.Start();
        }

        void HideTimer_Tick(object sender, System.EventArgs e)
        {
            // Fades out only when no fade is running and the pointer is outside; otherwise it
            // checks again every second, so the first check comes after three seconds and later
            // ones one second apart.
            if ((this.Fading == false) && (!MouseIsOver()))
            {
                this.HideTimer.Stop();
                FadeOut();
            }
            else
            {
                this.HideTimer.Interval = new TimeSpan(0, 0, 1);
            }

        } 

        void btnClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
 
            FadeOut();

        }


        static ContactPreviewWindow _previewWindow;

        public static ContactPreviewWindow PreviewWindow
        {
            get
            {
                if (_previewWindow == null)
                {
                    _previewWindow = new ContactPreviewWindow();
                }
                return _previewWindow;
            }
        }

        Contact m_Contact;
        public Contact Contact
        {
            get
            {
                return m_Contact;
            }
            set
            {
                this.DataContext = m_Contact = value;
            }
        }


        public static void PreviewContact(Contact contact, Control control)
        {



            PreviewWindow.Contact = contact;
            PreviewWindow.DataContext = contact;
            Point pt = App.GetScreenPoint(control, new Point(0, 0));


            // In the upper half of the screen the preview opens at the control's top edge;
            // otherwise it sits above it, moved 50 units back down. For example, with a 300-high
            // window and the control at Y 700 on a 1000-high screen, Top = 700 - 300 + 50 = 450.
            if (pt.Y < (App.ScreenHeight / 2))
            {
                PreviewWindow.Top = pt.Y;
            }
            else
            {
                PreviewWindow.Top = pt.Y - PreviewWindow.Height;
                PreviewWindow.Top += 50;
            }
            PreviewWindow.Left = pt.X;

            PreviewWindow.WindowStartupLocation = WindowStartupLocation.Manual;
            // An owned window stays above its owner; the owner is cleared again when the fade-out
            // completes.
            PreviewWindow.Owner = Window.GetWindow(control);
            
    
            PreviewWindow.FadeIn();
            PreviewWindow.Focus();
            PreviewWindow.StartHideTimer();


        }

        void FadeIn()
        {
            try
            {

                App.PlaySound("FadeIn");
                this.Opacity = 0;

  
                // While a fade is running the window is already shown, so Show is skipped and only
                // the opacity animation restarts from zero.
                if (this.Fading == false)
                {
                    this.Show();
                    
                }
                Duration d = new Duration(TimeSpan.FromMilliseconds(350));

                DoubleAnimation da = new DoubleAnimation(0, 1, d);
                da.Completed += new System.EventHandler(DAFadeIn_Completed);
                this.BeginAnimation(Window.OpacityProperty, da);
                this.Fading = true;
            }
            catch (System.Exception Ex)
            {
                App.LogEvent("Exception in ContactPreviewWindow:" + Ex.Message);
            }

        }

        bool Fading = false;

        void FadeOut()
        {
            App.PlaySound("FadeOut");
            Duration d = new Duration(TimeSpan.FromMilliseconds(200));

            DoubleAnimation da = new DoubleAnimation(1, 0, d);
            da.Completed += new System.EventHandler(DAFadeOut_Completed);
            this.BeginAnimation(Window.OpacityProperty, da);
            this.Fading = true;
        }

        void DAFadeIn_Completed(Object sender,EventArgs e)
        {
            this.Fading = false;
        }

        void DAFadeOut_Completed(Object sender, EventArgs e)
        {
            // Hiding rather than closing keeps the shared instance usable, since a closed WPF
            // window cannot be shown again.
            this.Owner = null;
            this.Hide();
            this.Fading = false;

        }

        void Window_LostFocus(object sender, RoutedEventArgs e)
        {
            FadeOut();
        }

        void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            App.MainAppWindow.OpenContactPage(this.Contact, null);

            
            FadeOut();
            
        }

        private void imgClose_MouseDown(object sender, MouseButtonEventArgs e)
        {
            btnClose_Click(sender, e);
        }
    }
}
