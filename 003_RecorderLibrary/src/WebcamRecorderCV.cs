using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using NAudio.CoreAudioApi;

namespace RecorderLibrary
{
    /// <summary>
    /// Webcam recorder over OpenCvSharp: Camera finds the device and its resolution, VideoRecorder
    /// shows the preview and records the picture (H.264 through ffmpeg, else MJPEG), and
    /// VideoAudioRecorder records the sound to MP3. The picture and the sound are two files; the
    /// caller merges them, delaying the audio by AudioVideoOffsetMs.
    /// </summary>
    public class WebcamRecorderCV : UserControl, IDisposable
    {
        public delegate void StatusChangeEventHandler(string status);

        /// <summary>"success" once the camera is open, "failure" when it could not be opened.</summary>
        public event StatusChangeEventHandler StatusChange;

        private readonly Image preview = new Image { Stretch = Stretch.Uniform };
        private readonly DispatcherTimer previewTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(33) };
        private WriteableBitmap previewBitmap;
        private VideoRecorder videoRecorder;
        private int openedFps;
        private VideoAudioRecorder audioRecorder;
        private bool recording;
        private DateTime audioStartedAt;
        private Task<DateTime?> firstFrameAt;
        // Raised by every Init and close, so a camera opened for an older Init is dropped.
        private int openRequest;

        public WebcamRecorderCV()
        {
            Content = preview;
            previewTimer.Tick += (s, e) => videoRecorder?.GetPreviewFrame(previewBitmap);
        }

        public string VideoSourceName { get; set; }
        public string AudioSourceName { get; set; }
        public string FormattedVideoEncodingProperties { get; set; }
        public string FFMpegPath { get; set; }
        public int Fps { get; set; } = 24;

        /// <summary>The file the caller makes of the recording; the recorder's own files sit beside it.</summary>
        public string FilePath { get; set; }

        /// <summary>True once the camera is open and showing its preview.</summary>
        public bool IsReady { get; private set; }

        public DateTime TimeStarted { get; set; }
        public DateTime TimeStopped { get; set; }
        public string VideoFilePath { get; private set; }
        public string AudioFilePath { get; private set; }
        public bool RecordedVideoIsH264 { get; private set; }

        /// <summary>How much later the sound started than the first video frame, in milliseconds.</summary>
        public double AudioVideoOffsetMs { get; private set; }

        /// <summary>This recorder writes picture and sound apart, never one file with both.</summary>
        public bool UsingSinglePassFFmpeg => false;
        public string SinglePassOutputPath => null;

        /// <summary>The camera's controls (brightness and the like) are not reachable through OpenCV: none are listed.</summary>
        public string VideoCapabilitiesString => string.Empty;

        public List<Camera.VideoDevice> GetVideoDevices() => Camera.GetVideoDevices();

        public List<Camera.AudioDevice> GetAudioDevices() => Camera.GetAudioDevices();

        /// <summary>The sound sources VideoAudioRecorder can take: capture devices, then the outputs it records by loopback.</summary>
        public List<string> GetAudioRecorderDeviceNames()
        {
            return new VideoAudioRecorder().GetInputDevices()
                .Select(d => d.DataFlow == DataFlow.Render ? VideoAudioRecorder.LoopbackPrefix + d.DeviceFriendlyName : d.DeviceFriendlyName)
                .ToList();
        }

        /// <summary>
        /// Finds the camera at once (a missing one is in WebcamRecorder.Error when Init returns) and
        /// opens it in the background; IsReady and StatusChange tell when it is done.
        /// </summary>
        public void Init(string videoDeviceName, string videoEncodingProperties, string audioDeviceName, int fps)
        {
            VideoSourceName = videoDeviceName;
            AudioSourceName = audioDeviceName;
            FormattedVideoEncodingProperties = videoEncodingProperties;
            Fps = fps;
            CloseCamera();
            int request = openRequest;
            Camera camera;
            try { camera = FindCamera(videoDeviceName); }
            catch (Exception ex)
            {
                Fail(ex);
                return;
            }
            Task.Run(() =>
            {
                VideoRecorder opened = null;
                Exception error = null;
                try { opened = OpenCamera(camera, fps); }
                catch (Exception ex) { error = ex; }
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (request != openRequest)
                    {
                        opened?.Dispose();
                        return;
                    }
                    if (error != null)
                    {
                        Fail(error);
                        return;
                    }
                    ShowCamera(opened, fps);
                    StatusChange?.Invoke("success");
                }));
            });
        }

        private void Fail(Exception error)
        {
            EllaFen.MitarenLogger.LogEvent("[WebcamRecorderCV] Init failed: " + error.Message);
            WebcamRecorder.Error = error.Message;
            StatusChange?.Invoke("failure");
        }

        private static Camera FindCamera(string deviceName)
        {
            var camera = new Camera(deviceName);
            camera.Init();
            return camera;
        }

        private VideoRecorder OpenCamera(Camera camera, int fps)
        {
            using (camera)
            {
                // A camera that lists no usable format is asked for 1280x720, the size Camera aims for.
                int width = camera.ResolutionWidth > 0 ? camera.ResolutionWidth : 1280;
                int height = camera.ResolutionHeight > 0 ? camera.ResolutionHeight : 720;
                if (string.IsNullOrEmpty(FormattedVideoEncodingProperties))
                    FormattedVideoEncodingProperties = $"{width} x {height} {fps}fps";
                return new VideoRecorder(camera.DeviceIndex, width, height, fps);
            }
        }

        private void ShowCamera(VideoRecorder opened, int fps)
        {
            videoRecorder = opened;
            openedFps = fps;
            previewBitmap = new WriteableBitmap(opened.PreviewWidth, opened.PreviewHeight, 96, 96, PixelFormats.Bgr24, null);
            preview.Source = previewBitmap;
            previewTimer.Start();
            IsReady = true;
        }

        private void CloseCamera()
        {
            openRequest++;
            IsReady = false;
            previewTimer.Stop();
            preview.Source = null;
            videoRecorder?.Dispose();
            videoRecorder = null;
        }

        /// <summary>
        /// Starts the picture beside FilePath (name_video.ts, or .avi without ffmpeg) and the sound
        /// (name_audio.mp3). Without a usable microphone the picture is recorded alone.
        /// </summary>
        public void Record()
        {
            if (!IsReady) throw new InvalidOperationException("The camera is not ready");
            if (recording) return;
            if (Fps != openedFps)
            {
                // The frame rate is fixed when the camera opens.
                string name = VideoSourceName;
                CloseCamera();
                ShowCamera(OpenCamera(FindCamera(name), Fps), Fps);
            }

            string basePath = Path.Combine(Path.GetDirectoryName(FilePath), Path.GetFileNameWithoutExtension(FilePath));
            videoRecorder.FFMpegPath = FFMpegPath;
            videoRecorder.Error = null;
            videoRecorder.StartRecording(basePath + "_video.avi");
            if (videoRecorder.Error != null) throw new InvalidOperationException(videoRecorder.Error);
            recording = true;
            VideoFilePath = videoRecorder.OutputFilePath;
            AudioFilePath = basePath + "_audio.mp3";
            TimeStarted = DateTime.Now;

            try
            {
                audioRecorder = new VideoAudioRecorder();
                audioRecorder.SetAudioSource(AudioSourceName);
                audioRecorder.StartRecording(AudioFilePath);
                audioStartedAt = DateTime.Now;
            }
            catch (Exception ex)
            {
                EllaFen.MitarenLogger.LogEvent("[WebcamRecorderCV] no sound, recording the picture alone: " + ex.Message);
                audioRecorder = null;
            }

            var recorder = videoRecorder;
            firstFrameAt = Task.Run(() => recorder.WaitForFirstFrame(10000) ? DateTime.Now : (DateTime?)null);
        }

        /// <summary>Ends the recording: the video file is closed and the sound written as MP3.</summary>
        public void Stop()
        {
            if (!recording) return;
            recording = false;
            TimeStopped = DateTime.Now;
            videoRecorder.StopRecording();
            RecordedVideoIsH264 = videoRecorder.RecordedVideoIsH264;
            AudioVideoOffsetMs = 0;
            if (audioRecorder != null)
            {
                audioRecorder.StopRecording();
                audioRecorder = null;
                DateTime? firstFrame = firstFrameAt.IsCompleted ? firstFrameAt.Result : null;
                if (firstFrame.HasValue)
                    AudioVideoOffsetMs = (audioStartedAt - firstFrame.Value).TotalMilliseconds;
            }
        }

        /// <summary>Ends the recording and deletes what it wrote.</summary>
        public void Cancel()
        {
            Stop();
            foreach (string file in new[] { VideoFilePath, AudioFilePath })
            {
                try
                {
                    if (!string.IsNullOrEmpty(file) && File.Exists(file)) File.Delete(file);
                }
                catch (IOException) { }
            }
        }

        /// <summary>Stops any recording and closes the camera; Init opens it again.</summary>
        public void Dispose()
        {
            Stop();
            CloseCamera();
        }
    }
}
