/*
 * Provides a text-entry window laid over the main window's panel, with speech input through
 * txtText and the system on-screen keyboard. The constructor copies the panel's size and position
 * and restores the speech-on-startup setting. It then starts a one-shot 100 ms timer whose tick
 * moves focus into txtText. Toolbar buttons edit the text by their Tag. The Escape, compose, check
 * and cancel paths all end in StopTimerAndClose, which closes the on-screen keyboard and stops the
 * timer before the window closes.
 */
using System;
using System.Media;
using System.Speech.Recognition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Speech;
using System.Windows.Input;
using System.Threading;
using System.Windows.Threading;
using NAudio.Wave;
using SpeechLibrary;
using System.ServiceModel;
using Calrorio.Controls;
using System.Xml.Serialization;
using NAudio.Wave.SampleProviders;
using NAudio.Wave.Compression;
using System.Windows.Interop;
using System.Security.Policy;
using System.Windows.Controls.Ribbon;
using System.Security;
using Osklib;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Calrorio
{
    public partial class OSKWindow : Window
    {
        /// <summary>
        /// One-shot timer: its Tick stops it on the first run.
        /// </summary>
        DispatcherTimer Timer;

        public OSKWindow()
        {
            InitializeComponent();

            // App.MainAppWindow must already exist, since its panel geometry sizes this window.
            this.Height = App.MainAppWindow.PanelHeight;
            this.Width = App.MainAppWindow.PanelWidth;
            this.Left = App.MainAppWindow.PanelLeft;
            this.Top = App.MainAppWindow.PanelTop;

            bool sos = App.GetUserSettingBool("SpeechOnStartup", false);
            SpeechOnStartupCheckbox.IsChecked = sos;

            // When the saved setting is on, listening starts at once. The checkbox above shows the
            // same stored value.
            if (sos == true)
            {
                txtText.SetFocus();
                txtText.StartListening();
                txtText.Expand();
            }

            txtText.SetOSKMode("<press start to use speech recognition>");

            StartTimer();
        }

        private void ShowOnScreenKeyboard()
        {
            txtText.Focus();
            Osklib.OnScreenKeyboard.Show();
            txtText.Focus();
        }

        private void StartTimer()
        {
            Timer = new DispatcherTimer();
            Timer.Tick += Timer_Tick;
            // The first tick comes 100 ms later, after the constructor has returned, and only then
            // is focus set.
            Timer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            Timer.Start();

        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes this tick the only one.
            Timer.Stop();
            txtText.SetFocus();
            txtText.Focus();
        }

        private void StopTimerAndClose()
        {
            // The on-screen keyboard is closed before the window, so it does not stay open after
            // this window goes.
            Osklib.OnScreenKeyboard.Close();

            if (Timer != null)
                Timer.Stop();

            Close();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                StopTimerAndClose();
        }

        private void ToolbarButton_Click(object sender, RoutedEventArgs e)
        {
            // Every button wired to this handler needs a Tag. A tag not listed below does nothing.
            string tag = (sender as Button).Tag.ToString();

            switch (tag)
            {
                // The same sender and args go to the chat room page's handler, so it sees the
                // "compose" tag. CurrentChatRoomPage must be set.
                case "compose":
                    // We are done here, offload to chat room
                    App.LobbyPage.CurrentChatRoomPage.ToolbarButton_Click(sender, e);
                    // and close
                    StopTimerAndClose();
                    break;
                case "quote":
                    // The user is asked only when text exists. Answering No keeps the text, and
                    // the quote is appended to it.
                    if (!string.IsNullOrEmpty(txtText.Text))
                    {
                        if (MessageWindow.ShowMessageWindow("clear existing message?", txtText.Text, MessageBoxButton.YesNo) ==
                            MessageBoxResult.Yes)
                            txtText.Text = string.Empty;
                    }
                    txtText.Text += RandomQuotes.GetRandomQuote();
                    break;
                case "select all":
                    txtText.SelectAll();
                    break;
                case "spell check":
                    txtStatus.Text = "spell check not available yet";
                    break;
                case "clear":
                    txtText.Text = string.Empty;
                    break;
                case "back":
                    // Drops the last word: "hello big world" becomes "hello big", and "hello"
                    // becomes empty. With a trailing space, "hello " loses only that space.
                    int lastSpacePos = txtText.Text.LastIndexOf(" ");
                    if (lastSpacePos == -1)
                        txtText.Text = string.Empty;
                    else
                        txtText.Text = txtText.Text.Substring(0, lastSpacePos);
                    break;
            }
        }

        #region text callbacks - when text is accepted

        public delegate void TextAcceptedEventHandler(string s);
        public event TextAcceptedEventHandler TextAccepted;

        #endregion

        private void CheckButton_Click(object sender, RoutedEventArgs e)
        {
            // Commit runs before Text is read and handed to TextAccepted subscribers. The window
            // then closes.
            this.txtText.Commit();
            if (TextAccepted != null)
                TextAccepted(txtText.Text);
            StopTimerAndClose();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancel never raises TextAccepted. The window closes whichever answer is given.
            if (!string.IsNullOrEmpty(txtText.Text))
            {
                if (MessageWindow.ShowMessageWindow("clear existing message?", txtText.Text, MessageBoxButton.YesNo) ==
                    MessageBoxResult.Yes)
                    txtText.Text = string.Empty;                
            }
            StopTimerAndClose();
        }

        private void txt_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void txt_KeyUp(object sender, RoutedEventArgs e)
        {
        }
        private void txt_KeyUp()
        {
        }
        private void txtText_KeyUp()
        {
        }

        #region speech processing

        /// <summary>
        /// These checkbox handlers save each setting as soon as it is toggled.
        /// </summary>
        private void UseSpeechCheckBox_Unchecked(object sender, RoutedEventArgs e) => App.SaveUserSetting("SpeechOnStartup", false);
        private void UseSpeechCheckBox_Checked(object sender, RoutedEventArgs e) => App.SaveUserSetting("SpeechOnStartup", true);
        private void SendOnAcceptCheckbox_Unchecked(object sender, RoutedEventArgs e) => App.SaveUserSetting("SendOnAccept", false);
        private void SendOnAcceptCheckbox_Checked(object sender, RoutedEventArgs e) => App.SaveUserSetting("SendOnAccept", true);
        private void btnKeyboard_Click(object sender, RoutedEventArgs e)
        {
            // An open keyboard is closed first, so Show always starts it afresh.
            if (Osklib.OnScreenKeyboard.IsOpened())
                Osklib.OnScreenKeyboard.Close();
            Osklib.OnScreenKeyboard.Show();
        }

        #endregion        
    }
}
