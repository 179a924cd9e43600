using NAudio.Wave;
using System;
using System.IO;

namespace RecorderLibrary
{
    /// <summary>
    /// Playback of the last recording, the MP3 that StopRecording wrote, through the same
    /// DirectSoundOut that StopRecording releases.
    /// </summary>
    public partial class AudioRecorder
    {
        public delegate void RecorderNotificationEventHandler();
        public event RecorderNotificationEventHandler RecordingStopped;
        public event RecorderNotificationEventHandler PlaybackDone;

        private Mp3FileReader playbackReader;

        public void Play()
        {
            if (IsPlaying || IsRecording || string.IsNullOrEmpty(strExportMp3FileName) || !File.Exists(strExportMp3FileName))
            {
                return;
            }
            playbackReader = new Mp3FileReader(strExportMp3FileName);
            waveOut = new DirectSoundOut();
            waveOut.Init(playbackReader);
            waveOut.PlaybackStopped += WaveOut_PlaybackStopped;
            waveOut.Play();
            IsPlaying = true;
            CurrentState = VisiblityStates.PlayingState;
        }

        /// <summary>
        /// The control has no range selection, so the selection is the whole recording: this
        /// starts it unless Play already has.
        /// </summary>
        public void PlaySelection()
        {
            Play();
        }

        public void StopPlayback()
        {
            if (waveOut != null)
            {
                waveOut.PlaybackStopped -= WaveOut_PlaybackStopped;
                waveOut.Stop();
            }
            EndPlayback();
        }

        private void WaveOut_PlaybackStopped(object sender, StoppedEventArgs e)
        {
            EndPlayback();
        }

        private void EndPlayback()
        {
            waveOut?.Dispose();
            waveOut = null;
            playbackReader?.Dispose();
            playbackReader = null;
            if (IsPlaying)
            {
                IsPlaying = false;
                CurrentState = VisiblityStates.PausedState;
                PlaybackDone?.Invoke();
            }
        }
    }
}
