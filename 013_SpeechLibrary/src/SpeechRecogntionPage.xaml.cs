/*
 * Connects a WPF page to one shared speech Listener and shows its output. The first Loaded event
 * subscribes the page to the listener's log, mode and text events and binds the page to the
 * listener. Each recognised text is passed on to this page's own subscribers and then added to a
 * history list, and log lines go to a log list. Buttons and callers send short command words to
 * RunCommand, which starts or stops the listener, toggles the log panel, opens settings, or passes
 * "close" on to subscribers.
 */
using System;
using System.Net.Http;
using System.Windows;
using Microsoft.CognitiveServices.Speech;
using System.Speech.Recognition;

namespace SpeechLibrary
{
    public partial class SpeechRecogntionPage
    {

        public delegate void SpeechEventDelegate(string speechevent, object value = null);
        public delegate void CurrentTextChangedDelegate(string strText);

        /// <summary>
        /// Static, so every page instance shares one Listener.
        /// </summary>
        private static Listener _listener;

        public static Listener Listener
        {
            get
            {
                // Created on first access, so Kill and Loaded never see null here.
                if (_listener == null) _listener = new Listener();
                return _listener;
            }
        }


        

        public SpeechRecogntionPage()
        {
            InitializeComponent();
            this.Loaded += SpeechRecogntionPage_Loaded;
        }

        public event SpeechEventDelegate SpeechCommand;
        public event CurrentTextChangedDelegate CurrentTextChanged;

        void SpeechRecogntionPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Removing before adding keeps one subscription per handler even if Loaded fires more
            // than once.
            Listener.OnLogEvent -= Listener_LogEvent;
            Listener.OnLogEvent += Listener_LogEvent;

            Listener.ModeChanged -= Listener_ModeChanged;
            Listener.ModeChanged += Listener_ModeChanged;

            Listener.CurrentTextChanged -= Listener_CurrentTextChanged;
            Listener.CurrentTextChanged += Listener_CurrentTextChanged;

            this.DataContext = Listener;
        }

        void Listener_CurrentTextChanged(string strText)
        {
            // Subscribers receive every text, including blank ones that the history skips.
            if (CurrentTextChanged != null) CurrentTextChanged(strText);
            // Queued on the page's dispatcher, so the list is changed on the UI thread.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (String.IsNullOrEmpty(strText.Trim())) return;
                HistoryList.Items.Add(strText);
                HistoryList.ScrollIntoView(HistoryList.Items[HistoryList.Items.Count - 1]);

            }));
        }

        void Listener_ModeChanged(Listener.Mode mode)
        {
            Listener_LogEvent("MODE CHANGE: " + mode.ToString());
        }

        void Listener_LogEvent(string strEvent)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                LogList.Items.Add(strEvent);
                LogList.ScrollIntoView(LogList.Items[LogList.Items.Count - 1]);
            }));
            Console.WriteLine(strEvent);
        }

        /// <summary>
        /// Matching ignores case, so "Start" runs as "start"; words with no case are ignored.
        /// </summary>
        public void RunCommand(string cmd)
        {
            switch (cmd.ToLower())
            {
                case "logs":
                    if (LogListGrid.Visibility == Visibility.Visible) LogListGrid.Visibility = Visibility.Hidden;
                    else LogListGrid.Visibility = Visibility.Visible;
                    break;
                case "start":
                    Listener.Start();
                    break;
                case "stop":
                    Listener.Stop();
                    break;
                case "settings":
                    string cmdline = @"rundll32.exe Shell32.dll,Control_RunDLL Mmsys.cpl,,1"; // for sound settings
                    System.Diagnostics.Process.Start("cmd.exe", "/C " + cmdline);
                    break;
                case "close":
                    // Only "close" is passed on to SpeechCommand subscribers.
                    FireSpeechEvent(cmd);
                    break;
            }
        }

        void FireSpeechEvent(string speechevent)
        {
            if (SpeechCommand != null) SpeechCommand(speechevent);
        }

        void Button_Click(object sender, RoutedEventArgs e)
        {
            // Each button's Tag holds the command word it sends.
            string strCmd = (sender as System.Windows.Controls.Button).Tag.ToString().ToLower();
            RunCommand(strCmd);
        }

        public void Kill()
        {
            if (Listener != null) Listener.Stop();
        }

    }
}
