/*
 * Drives a record/play/pause toolbar as a small state machine. Each command string, from a button
 * Tag or from Pause and Resume, sets the state text and colour and starts or stops a one-second
 * timer. It then calls VisiblityStateChanged to enable, disable, show or hide the buttons and to
 * fill the instruction and status texts. After every command, and once on load, ButtonClick
 * reports the state, status and instruction texts. While the timer runs, it shows elapsed time and
 * raises TimerTick each second.
 */
using System;
using Microsoft.Win32;
using EmailLibrary;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Calrorio
{
    public partial class RecordingToolbar : UserControl
    {
        public RecordingToolbar()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Receives the three texts in the order state, status, instructions, read after the
        /// command has updated them.
        /// </summary>
        public delegate void ButtonClickDelegate(string strState, string strStatus, string strInstructions);
        public event ButtonClickDelegate ButtonClick;

        /// <summary>
        /// Layouts applied by VisiblityStateChanged. PushButton never selects DISABLED, so that
        /// layout comes only from a direct call.
        /// </summary>
        public enum VisiblityStates
        {
            NEW_MESSAGE,
            RECORDING,
            PAUSED,
            IDLE_DIRTY,
            PLAYBACK,
            DISABLED
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // On load the toolbar starts in NEW_MESSAGE and reports it, so a subscriber attached
            // before loading sees the initial texts. txtState keeps whatever the XAML gives it,
            // since NEW_MESSAGE does not set it.
            VisiblityStateChanged(VisiblityStates.NEW_MESSAGE);
            if (ButtonClick != null)
            {
                ButtonClick(txtState.Text, txtStatus.Text, txtInstructions.Text);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Each button's Tag carries the command word passed to PushButton.
            string strTag = (sender as Button).Tag.ToString();
            PushButton(strTag);
        }

        public void Pause()
        {
            PushButton("pause");
        }
        public void Resume()
        {
            PushButton("resume");
        }
        /// <summary>
        /// Matching is case-insensitive through ToLower. An unknown tag changes nothing but still
        /// raises ButtonClick with the current texts.
        /// </summary>
        public void PushButton(string strTag)
        {
            switch (strTag.ToLower())
            {
                case "record":
                    // StartTimer first resets Seconds to zero, so record, play and resume each
                    // count from 00:00.
                    StartTimer();
                    txtState.Text = "recording";
                    StateColor = Colors.DarkRed;
                    VisiblityStateChanged(VisiblityStates.RECORDING);
                    break;
                case "play":
                    StartTimer();
                    txtState.Text = "playing";
                    StateColor = Colors.Blue;
                    VisiblityStateChanged(VisiblityStates.PLAYBACK);
                    break;
                case "pause":
                    // Stopping keeps Seconds and the shown time, so the display freezes at the
                    // pause.
                    StopTimer();
                    txtState.Text = "paused";
                    StateColor = Colors.Orange;
                    VisiblityStateChanged(VisiblityStates.PAUSED);
                    break;
                case "resume":
                    StartTimer();
                    txtState.Text = "recording";
                    StateColor = Colors.DarkRed;
                    VisiblityStateChanged(VisiblityStates.RECORDING);
                    break;
                case "done":
                    // VisiblityStateChanged writes "please wait..." into txtInstructions, and the
                    // following line overwrites it with the state text. This order decides that
                    // subscribers get "attaching" as instructions; cancel below works the same way
                    // with "canceling".
                    txtState.Text = "attaching";
                    VisiblityStateChanged(VisiblityStates.IDLE_DIRTY);
                    txtInstructions.Text = txtState.Text;
                    StateColor = Colors.Green;
                    break;
                case "cancel":
                    txtState.Text = "canceling";
                    VisiblityStateChanged(VisiblityStates.IDLE_DIRTY);
                    txtInstructions.Text = txtState.Text;
                    StateColor = Colors.Red;
                    break;
            }            
            if (ButtonClick != null)
            {
                ButtonClick(txtState.Text, txtStatus.Text, txtInstructions.Text);
            }
            
        }
        /// <summary>
        /// Public colour for the current state. It stays Gold until a command sets it.
        /// </summary>
        public Color StateColor = Colors.Gold;
        /// <summary>
        /// Replaced by StartTimer on each start. It is null until the first start, which StopTimer
        /// checks for.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer TickTimer;
        /// <summary>
        /// Elapsed seconds since the last StartTimer, advanced by one on each tick.
        /// </summary>
        public int Seconds;
        public void StartTimer()
        {
            ResetTimer();
            // The previous timer was already stopped by ResetTimer. A fresh one is made so this
            // Tick handler is attached once to it.
            TickTimer = new System.Windows.Threading.DispatcherTimer();
            TickTimer.Tick += new EventHandler(TickTimer_Tick);
            // DispatcherTimer ticks on the UI thread, so TickTimer_Tick may set txtTimer directly.
            TickTimer.Interval = new TimeSpan(0, 0, 1);
            TickTimer.Start();
        }
        public void StopTimer()
        {
            if (TickTimer != null)
            {
                TickTimer.Stop();
            }
        }
        public void ResetTimer()
        {
            StopTimer();
            Seconds = 0;
        }

        private void TickTimer_Tick(object sender, EventArgs e)
        {
            Seconds++;
            TimeSpan ts = new TimeSpan(0, 0, Seconds);
            // Hours are shown only from one hour on: Seconds 125 gives 02:05, and Seconds 3725
            // gives 01:02:05. TimeSpan.Hours wraps at 24, so whole days do not appear.
            if (ts.TotalHours >= 1)
            {
                txtTimer.Text = string.Format("{0:D2}:{1:D2}:{2:D2}", ts.Hours, ts.Minutes, ts.Seconds);
            }
            else
            {
                txtTimer.Text = string.Format("{0:D2}:{1:D2}", ts.Minutes, ts.Seconds);
            }
            // TimerTick carries no data, so handlers read Seconds for the count.
            if (TimerTick != null)
            {
                TimerTick();
            }
        }
        public delegate void TimerTickDelegate();
        public event TimerTickDelegate TimerTick;


        /// <summary>
        /// Sets enabled and visible flags and the instruction and status texts for the given state.
        /// txtState is left to PushButton.
        /// </summary>
        public void VisiblityStateChanged(VisiblityStates state)
        { 
            switch(state)
            {
                case VisiblityStates.NEW_MESSAGE:                    
                    btnRecord.IsEnabled = true;
                    btnRecord.Visibility = Visibility.Visible;
                    btnPlay.IsEnabled = false;
                    btnDone.IsEnabled = false;
                    btnCancel.IsEnabled = true;
                    btnPause.IsEnabled = false;
                    // Pause and resume share one spot, and in every state at most one of them is
                    // visible.
                    btnPause.Visibility = Visibility.Collapsed;
                    btnResume.Visibility = Visibility.Collapsed;
                    txtInstructions.Text = "press 'record' to begin";
                    // Status repeats the instruction after a prefix, so the instruction must be
                    // assigned first.
                    txtStatus.Text = "new message...    " + txtInstructions.Text;
                    break;

                case VisiblityStates.IDLE_DIRTY:                    
                    btnRecord.IsEnabled = false;
                    btnRecord.Visibility = Visibility.Visible; 
                    btnPlay.IsEnabled = true;
                    btnDone.IsEnabled = true;
                    btnCancel.IsEnabled = true;
                    btnPause.IsEnabled = false;
                    btnPause.Visibility = Visibility.Collapsed;
                    btnResume.Visibility = Visibility.Collapsed;
                    txtInstructions.Text = "please wait...";
                    txtStatus.Text = txtInstructions.Text;
                    break;
                case VisiblityStates.PLAYBACK:
                    btnRecord.IsEnabled = false;
                    btnRecord.Visibility = Visibility.Collapsed;
                    btnPlay.IsEnabled = false;
                    btnDone.IsEnabled = true;
                    btnCancel.IsEnabled = true; 
                    btnPause.IsEnabled = true;
                    btnPause.Visibility = Visibility.Visible;
                    btnResume.Visibility = Visibility.Collapsed;
                    txtInstructions.Text = "playing...'pause' or 'attach' when done";
                    txtStatus.Text = "playing...";
                    break;

                case VisiblityStates.RECORDING:                    
                    btnRecord.IsEnabled = false;
                    btnRecord.Visibility = Visibility.Collapsed;
                    btnPlay.IsEnabled = false;
                    btnDone.IsEnabled = true;
                    btnCancel.IsEnabled = true;
                    btnPause.IsEnabled = true;
                    btnPause.Visibility = Visibility.Visible;
                    btnResume.Visibility = Visibility.Collapsed;
                    txtInstructions.Text = "recording... press 'pause' or 'done' when finished";
                    txtStatus.Text = "recording...";
                    break;
                case VisiblityStates.PAUSED:
                    btnRecord.IsEnabled = false;
                    btnRecord.Visibility = Visibility.Collapsed;
                    btnPlay.IsEnabled = false;
                    btnDone.IsEnabled = true;
                    btnCancel.IsEnabled = true;
                    btnPause.IsEnabled = false;
                    btnPause.Visibility = Visibility.Collapsed;
                    // Only this state touches btnResume.IsEnabled. The other states hide it
                    // instead.
                    btnResume.IsEnabled = true;
                    btnResume.Visibility = Visibility.Visible;
                    txtInstructions.Text = "paused... press 'resume' to continue or 'done' to finish";
                    txtStatus.Text = "paused";
                    break;
                case VisiblityStates.DISABLED:
                    // btnRecord visibility is left as it was, unlike in the other states.
                    btnRecord.IsEnabled = false;
                    btnPlay.IsEnabled = false;
                    btnDone.IsEnabled = false;
                    btnCancel.IsEnabled = false;
                    btnPause.IsEnabled = false;
                    btnPause.Visibility = Visibility.Collapsed;
                    btnResume.Visibility = Visibility.Collapsed;
                    txtInstructions.Text = "please wait....";
                    txtStatus.Text = "please wait...";
                    break;
                default:
                break;
            }
        }
        
    }
}
