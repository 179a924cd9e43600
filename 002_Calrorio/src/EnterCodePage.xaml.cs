/*
 * Runs the activation step in which the user confirms an emailed link and the app then asks the
 * service whether the stored token is valid. Assigning Token fills the welcome text and device
 * name, and it sets Email, which writes the first prompt into the status box. CheckToken is
 * started by the OK button or by RunCommand. It reads App.Token, calls IsTokenValid with one retry
 * and raises TokenValidated with the result. Resend_Click resets the email page and raises
 * TokenValidated with the resend flag set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Deployment;
using System.Deployment.Application;
using System.Windows.Threading;
using TelmeTo.ServiceReference;

namespace Calrorio
{
    public partial class EnterCodePage : Page
    {
        /// <summary>
        /// The first argument is the service's verdict. The second is true only for the resend
        /// request, which Resend_Click sends as (false, true).
        /// </summary>
        public delegate void TokenValidatedDelegate(bool valid, bool resend);
        public event TokenValidatedDelegate TokenValidated = null;
        /// <summary>
        /// This also marks a check as busy: RunCommand compares the status text with this exact
        /// string and does not start a second check while it is shown.
        /// </summary>
        private string activatingMessage = "Activating...please wait";
        private TelmeToToken _Token;
        private string _Email;
        private string UserName;
        public EnterCodePage()
        {
            InitializeComponent();
        }

        public TelmeToToken Token
        {
            get
            {
                return _Token;
            }
            set
            {
                _Token = value;
                // Setting Email overwrites the status text, so Token must be assigned before
                // CheckToken runs, because CheckToken sends Email to the service.
                this.Email = _Token.Email;

                txtWelcomeMessage.Text = _Token.WelcomeMessage;
                txtDeviceName.Text = _Token.DeviceName;

            }
         }

        private string Email
        {
            get
            {
                return _Email;
            }
            set
            {
                _Email = value;
                txtStatus.Text = "Please click the link that was sent to " + this._Email + ".";
                
            }
        }

        public void RunCommand(string command)
        {
            App.LogEntry("commands", "EnterCodePage.RunCommand(" + command + ")");
            // Invoke runs the check on the UI thread and waits for it, because CheckToken touches
            // controls. The command text is only logged, so any command starts a check.
            this.Dispatcher.Invoke(new Action(() => { if (txtStatus.Text != activatingMessage) CheckToken(); }));
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {           
            CheckToken();
        }

        private void CheckToken()
        {
            
            try
            {
                txtStatus.Text = activatingMessage;
                OKButton.IsEnabled = false;
                string token = App.Token;

                // The not-activated text and the event are both tied to having a subscriber. With
                // none, the status keeps the activating text.
                if (token == null)
                {
                    if (TokenValidated != null)
                    {
                        txtStatus.Text = this.notActivatedMessage;
                        this.TokenValidated(false, false);
                    }
                    OKButton.IsEnabled = true;
                    return;
                }

                bool result = false;
                // Pumping the dispatcher lets the activating text and the disabled button paint
                // before the sleep and the blocking service call on the UI thread.
                App.DoEventsWPF();
                Thread.Sleep(340);
                try
                {
                    result = App.ServiceClient.IsTokenValid(token, Email, UserName, App.InstallationID);
                    
                }
                catch (Exception)
                {
                    // If the first call throws, there is one retry after a pause. If the retry
                    // throws too, the outer catch shows and logs the message, and TokenValidated
                    // is not raised.
                    Thread.Sleep(1834);
                    result = App.ServiceClient.IsTokenValid(token, Email, UserName, App.InstallationID);

                }

                // On success the status keeps the activating text, and the subscriber decides what
                // comes next.
                if (!result)
                
                {
                    txtStatus.Text = this.notActivatedMessage;
                }

                if (TokenValidated != null)
                    TokenValidated(result, false);
                
            }
            catch (Exception ex)
            {
                txtStatus.Text = ex.Message;
                App.LogException(ex);
            }

            // Reached on every path except the early return, which re-enables the button itself.
            OKButton.IsEnabled = true;
        }

        private string notActivatedMessage
        {
            get
            {
                // The current time is appended so that each failed check visibly changes the text,
                // even when everything else is the same.
                return "Mitaren has not been activated on this device."  + Environment.NewLine + Environment.NewLine +
                    "Please check " + this.Email + " for a verfication email." + Environment.NewLine + Environment.NewLine + "[" + DateTime.Now.ToLongTimeString().ToLower() + "]";

            }
        }

        private void Resend_Click(object sender, RoutedEventArgs e)
        {

            // Resets the email page through the window's static reference, so that it is ready to
            // take an address again.
            if (StartupWizardWindow.EnterEmailPage != null)
            {
                StartupWizardWindow.EnterEmailPage.OKButton.Opacity = 1;
                StartupWizardWindow.EnterEmailPage.txtStatus.Text = "verify email";
            }

            if (TokenValidated != null)
                TokenValidated(false, true);
        }

    }
}
