/*
 * Records a DirectShow camera to disk while also serving a downsampled live preview. The
 * constructor starts a preview thread that opens the camera and reads frames in a loop. Each frame
 * is resized and published as BGR bytes under a lock for GetPreviewFrame, and while recording the
 * full frame is also copied into a shared Mat. StartRecording picks a sink: an ffmpeg process fed
 * raw frames on stdin that writes H.264 MPEG-TS, or an OpenCV MJPEG writer. It then starts a
 * writer thread that paces output to the target frame rate and saves periodic thumbnails.
 * StopRecording joins that thread before finalizing the sink.
 */
using NAudio.Wave;
using OpenCvSharp;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using EllaFen;


namespace RecorderLibrary
{
    public class VideoRecorder : IDisposable
    {
        public delegate void RecorderEventDelegate(string strEvent, object param = null);
        
        public event RecorderEventDelegate OnRecorderEvent;
        public string FFMpegPath { get; set; }

        /// <summary>
        /// StartRecording and StopRecording set this when they catch an exception; those methods
        /// report failure through this text instead of throwing.
        /// </summary>
        public string Error;

        /// <summary>
        /// The preview thread opens, reads and releases this capture; other threads only check it
        /// through IsVideoCaptureValid.
        /// </summary>
        VideoCapture _videoCapture;
        public string OutputFilePath { get; private set; }

        /// <summary>
        /// True when the file at <see cref="OutputFilePath"/> is H.264 in MPEG-TS (live
        /// ffmpeg encode). False means the recording is an MJPEG AVI.
        /// </summary>
        public bool RecordedVideoIsH264 { get; private set; }

        VideoCaptureAPIs _videoCaptureApi => VideoCaptureAPIs.DSHOW;
        VideoWriter _videoWriter;

        Process _ffmpegProcess;
        Stream _ffmpegStdin;
        /// <summary>
        /// StartRecording chooses the sink and the writer thread reads these flags, hence volatile.
        /// _pipeBroken is set after the first failed stdin write, so later frames are dropped
        /// instead of retried.
        /// </summary>
        volatile bool _usingFFmpegPipe;
        volatile bool _pipeBroken;
        /// <summary>
        /// Reused packed BGR buffer for each frame sent to ffmpeg; it is reallocated only when the
        /// frame's byte size changes.
        /// </summary>
        byte[] _frameBuffer;

        private ManualResetEventSlim _threadStopEvent = new ManualResetEventSlim(false);
        private ManualResetEventSlim _previewStopEvent = new ManualResetEventSlim(false);
        /// <summary>
        /// Latest full-size frame handed from the preview thread to the writer thread. It is
        /// guarded by _frameLock, together with _hasFrame, which marks it as not yet written.
        /// </summary>
        private Mat _capturedFrame = new Mat();
        /// <summary>
        /// Copy of the most recent frame sent to the sink. It is used to repeat a frame when the
        /// camera lags and as the thumbnail source; only the writer thread and StopRecording touch
        /// it.
        /// </summary>
        private Mat _lastWrittenFrame = new Mat();
        private volatile bool _hasFrame;
        private object _frameLock = new object();
        private Thread _writerThread;
        private bool _disposed;
        /// <summary>
        /// The writer thread sets this after its first pass with a frame available, and each
        /// StartRecording resets it; WaitForFirstFrame blocks on it.
        /// </summary>
        private ManualResetEventSlim _firstFrameWritten = new ManualResetEventSlim(false);
        private readonly double _targetFps;
        private string _thumbnailDir;
        /// <summary>
        /// Thumbnail schedule on the recording clock: the first at 3 seconds, then at 60, 120, 180
        /// seconds and so on, each 320 pixels wide.
        /// </summary>
        private const double LiveThumbnailPosterSeconds = 3.0;
        private const int LiveThumbnailIntervalSeconds = 60;
        private const int LiveThumbnailWidth = 320;

        // Separate preview-only thread — no disk I/O, no blocking
        private readonly int _deviceIndex;
        private readonly int _requestedFrameWidth;
        private readonly int _requestedFrameHeight;
        /// <summary>
        /// The size the driver accepted after the requested size was applied; both recording sinks
        /// are sized from these values, not from the requested ones.
        /// </summary>
        private int _captureFrameWidth;
        private int _captureFrameHeight;
        /// <summary>
        /// Handshake with the constructor: the preview thread stores any camera open error here,
        /// then sets _cameraReady, so the constructor can rethrow the error on the caller's thread.
        /// </summary>
        private Exception _cameraInitError;
        private readonly ManualResetEventSlim _cameraReady = new ManualResetEventSlim(false);
        private Thread _previewThread;
        private readonly object _previewLock = new object();
        /// <summary>
        /// Preview pixels at three bytes per pixel with stride _previewStride, guarded by
        /// _previewLock; _previewReady becomes true after the first copy.
        /// </summary>
        private byte[] _previewPixels;
        private int _previewWidth;
        private int _previewHeight;
        private int _previewStride;
        private volatile bool _previewReady;
        /// <summary>
        /// The preview thread reads this on every frame to decide whether to hand the frame to the
        /// writer thread.
        /// </summary>
        private volatile bool _isRecording;
        private const int PreviewMaxWidth = 640;
        private const int PreviewMaxHeight = 480;

        public int PreviewWidth => _previewWidth;
        public int PreviewHeight => _previewHeight;

        /// <summary>
        /// False once disposed, or when the capture is missing, closed or already disposed. The
        /// preview thread may dispose the capture concurrently, so an ObjectDisposedException
        /// counts as not valid.
        /// </summary>
        private bool IsVideoCaptureValid
        {
            get
            {
                if (_disposed || _videoCapture == null) return false;
                try { return !_videoCapture.IsDisposed && _videoCapture.IsOpened(); }
                catch (ObjectDisposedException) { return false; }
            }
        }

        /// <summary>
        /// Blocks, with no timeout, until the preview thread has tried to open the camera, and
        /// rethrows any exception from that attempt.
        /// </summary>
        public VideoRecorder(int deviceIndex, int frameWidth, int frameHeight, double fps)
        {
            _targetFps = fps;
            _deviceIndex = deviceIndex;
            _requestedFrameWidth = frameWidth;
            _requestedFrameHeight = frameHeight;

            // Compute downsampled preview size once, to be used by both preview producer and consumer.
            if (frameWidth > PreviewMaxWidth || frameHeight > PreviewMaxHeight)
            {
                // Fits the preview within 640 by 480 and keeps the aspect ratio. For 1920x1080 the
                // scale is min(0.333, 0.444) = 0.333, giving 640x360 with a stride of 1920 bytes;
                // smaller frames keep their size.
                double scale = Math.Min((double)PreviewMaxWidth / frameWidth, (double)PreviewMaxHeight / frameHeight);
                _previewWidth = (int)(frameWidth * scale);
                _previewHeight = (int)(frameHeight * scale);
            }
            else
            {
                _previewWidth = frameWidth;
                _previewHeight = frameHeight;
            }
            // Three bytes per pixel, matching the CV_8UC3 frames the preview loop copies.
            _previewStride = _previewWidth * 3;

            _previewStopEvent.Reset();
            _previewThread = new Thread(PreviewFrameLoop) { IsBackground = true, Name = "VideoRecorder_Preview" };
            _previewThread.Start();
            _cameraReady.Wait();
            if (_cameraInitError != null) throw _cameraInitError;
        }

        private void PreviewFrameLoop()
        {
            // Open camera on the preview thread — bind and configure on the same thread.
            try
            {
                _videoCapture = VideoCapture.FromCamera(_deviceIndex, _videoCaptureApi);
                _videoCapture.FrameWidth = _requestedFrameWidth;
                _videoCapture.FrameHeight = _requestedFrameHeight;
                _videoCapture.Fps = _targetFps;
                // The driver may not honour the requested size, so the accepted size is read back
                // here.
                _captureFrameWidth = _videoCapture.FrameWidth;
                _captureFrameHeight = _videoCapture.FrameHeight;
            }
            catch (Exception ex)
            {
                // The event is set even on failure; otherwise the constructor would wait forever.
                _cameraInitError = ex;
                _cameraReady.Set();
                return;
            }
            _cameraReady.Set();

            try
            {
                using (var capture = new Mat())
                using (var resized = new Mat())
                {
                    // Cache OpenCV types up front — these are immutable for the lifetime
                    // of the recorder, so we can avoid recreating them every frame.
                    Size previewSize = new Size(_previewWidth, _previewHeight);

                    // Polls the stop event without waiting; pacing comes from the blocking camera
                    // read and the short sleeps after failures.
                    while (!_previewStopEvent.Wait(0))
                    {
                        try
                        {
                            if (!IsVideoCaptureValid) { Thread.Sleep(50); continue; }
                            if (!_videoCapture.Read(capture) || capture.Empty())
                            {
                                // Camera may be closed/busy; keep trying at a slow rate instead of spinning.
                                Thread.Sleep(10);
                                continue;
                            }

                            // When recording is active, also save this frame for the recording thread
                            // (reusing the frame we already grabbed — no second camera read needed).
                            if (_isRecording)
                            {
                                // Copies the full-size frame under _frameLock so the writer never
                                // reads a half-updated Mat; a frame the writer has not consumed
                                // yet is simply overwritten.
                                lock (_frameLock)
                                {
                                    capture.CopyTo(_capturedFrame);
                                    _hasFrame = true;
                                }
                            }

                            // Resize for preview only when needed — this downsamples the frame before UI upload.
                            Mat frameForPreview;
                            // Compares against the preview size fixed in the constructor, so a
                            // camera delivering a size other than the requested one is still
                            // resized to the buffer's dimensions.
                            if (capture.Width != _previewWidth || capture.Height != _previewHeight)
                            {
                                Cv2.Resize(capture, resized, previewSize, 0, 0, InterpolationFlags.Linear);
                                frameForPreview = resized;
                            }
                            else
                            {
                                frameForPreview = capture;
                            }

                            // Frames that are not 8-bit three-channel are skipped for the preview
                            // only; the recording copy above has already been made.
                            if (frameForPreview.Type() != MatType.CV_8UC3) continue;

                            int previewTotalBytes = frameForPreview.Rows * frameForPreview.Cols * 3;
                            lock (_previewLock)
                            {
                                // (Re)allocate pixel buffer only if size changed
                                if (_previewPixels == null || _previewPixels.Length != previewTotalBytes)
                                    _previewPixels = new byte[previewTotalBytes];
                                // The bytes are copied while the lock is held, so GetPreviewFrame
                                // never sees a partially written frame.
                                Marshal.Copy(frameForPreview.Data, _previewPixels, 0, previewTotalBytes);
                                _previewReady = true;
                            }
                        }
                        catch (ObjectDisposedException) { return; }
                        catch (Exception) { Thread.Sleep(30); }
                    }
                }
            }
            finally
            {
                // Releases the camera when the loop ends, whether through the stop event or a
                // disposal exception, and clears the field so IsVideoCaptureValid reports false.
                try
                {
                    if (_videoCapture != null && !_videoCapture.IsDisposed)
                    {
                        _videoCapture.Release();
                        _videoCapture.Dispose();
                    }
                }
                catch (ObjectDisposedException) { }
                finally { _videoCapture = null; }
            }
        }

        /// <summary>
        /// Update a WriteableBitmap directly from the preview pixel buffer.
        /// </summary>
        public bool GetPreviewFrame(System.Windows.Media.Imaging.WriteableBitmap wb)
        {
            // Expects a bitmap of PreviewWidth by PreviewHeight at three bytes per pixel, and
            // returns false until the first preview frame exists. The copy takes _previewLock, so
            // it waits for any frame being published.
            if (!_previewReady || wb == null) return false;
            lock (_previewLock)
            {
                if (_previewPixels == null) return false;
                wb.WritePixels(
                    new System.Windows.Int32Rect(0, 0, _previewWidth, _previewHeight),
                    _previewPixels,
                    _previewStride,
                    0);
            }
            return true;
        }

        public void StopPreview()
        {
            // Waits up to five seconds for the thread to finish; it is a background thread, so one
            // still stuck in a camera read does not keep the process alive.
            _previewStopEvent.Set();
            _previewThread?.Join(5000);
            _previewThread = null;
        }

        /// <summary>
        /// True once the writer thread of the current recording has passed its first-frame step;
        /// false if the timeout passes first.
        /// </summary>
        public bool WaitForFirstFrame(int timeoutMs = 5000)
        {
            return _firstFrameWritten.Wait(timeoutMs);
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        ~VideoRecorder()
        {
            Dispose(false);
        }

        /// <summary>
        /// Only the disposing path does any work, and the finalizer path does nothing. Marking the
        /// recorder disposed makes the preview loop stop reading the camera. Any recording is then
        /// finished, and last the preview thread is stopped, which releases the camera.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
            {
                _disposed = true;
                StopRecording();
                StopPreview();
            }
        }

        /// <summary>
        /// Does nothing if a writer thread already exists. Errors, including a camera that is not
        /// open, are caught and stored in Error instead of thrown, so callers check Error or
        /// WaitForFirstFrame.
        /// </summary>
        public void StartRecording(string path)
        {
            try
            {
                MitarenLogger.LogEvent($"[VideoRecorder] StartRecording: path={path}, fps={_targetFps}, resolution={_captureFrameWidth}x{_captureFrameHeight}");
                if (_writerThread != null)
                {
                    return;
                }

                if (!IsVideoCaptureValid)
                {
                    ThrowHelper.ThrowVideoCaptureNotReadyException();
                }

                // Reset before a sink is chosen, so a pipe failure from an earlier recording does
                // not silence this one.
                _pipeBroken = false;
                _usingFFmpegPipe = false;

                // Prefer live H.264 encode straight to a .ts sink while recording
                // (a .ts is just an MPEG-TS stream, so it is crash-resilient: a recording
                // cut off by a power loss or app crash still opens and plays).
                string tsPath = Path.ChangeExtension(path, ".ts");
                // The extension is swapped, so rec.avi records to rec.ts; OutputFilePath tells
                // callers which file was actually written.
                if (TryStartFFmpegPipe(tsPath))
                {
                    _usingFFmpegPipe = true;
                    OutputFilePath = tsPath;
                    RecordedVideoIsH264 = true;
                    MitarenLogger.LogEvent("[VideoRecorder] Live H.264 encode → " + tsPath);
                }
                else
                {
                    // Fallback (ffmpeg missing or failed to start): legacy MJPEG AVI sink.
                    _videoWriter = new VideoWriter(path, FourCC.MJPG, _targetFps, new Size(_captureFrameWidth, _captureFrameHeight));
                    // The MJPEG sink keeps the caller's original path and is sized to the accepted
                    // capture size.
                    OutputFilePath = path;
                    RecordedVideoIsH264 = false;
                    MitarenLogger.LogEvent("[VideoRecorder] Live H.264 unavailable — MJPEG fallback → " + path);
                }

                // Live thumbnails are written to a Thumbnails folder beside the recording.
                try
                {
                    // Thumbnails are set up only when the path has a directory part; a failure
                    // creating the folder disables them for this recording instead of failing the
                    // start.
                    string dir = Path.GetDirectoryName(path);
                    if (!string.IsNullOrEmpty(dir))
                    {
                        _thumbnailDir = Path.Combine(dir, "Thumbnails");
                        Directory.CreateDirectory(_thumbnailDir);
                    }
                }
                catch
                {
                    _thumbnailDir = null;
                }

                // The events are reset and _isRecording is set before the thread starts. The
                // preview thread then begins handing over frames, and WaitForFirstFrame waits for
                // this recording rather than a previous one.
                _threadStopEvent.Reset();
                _firstFrameWritten.Reset();
                _isRecording = true;
                _writerThread = new Thread(AddCameraFrameToRecordingThread);
                _writerThread.Start();
            }
            catch (Exception ex)
            {
                MitarenLogger.LogEvent($"[VideoRecorder] StartRecording ERROR: {ex.Message}");
                Error = "error in StartRecording: " + ex.Message;
            }
        }

        /// <summary>
        /// Spawn ffmpeg in stdin-rawvideo mode writing H.264 MPEG-TS to
        /// <paramref name="tsPath"/>.
        /// </summary>
        private bool TryStartFFmpegPipe(string tsPath)
        {
            try
            {
                // Returns false without starting anything when no ffmpeg executable is configured
                // or the file is missing, which makes StartRecording fall back to MJPEG.
                if (string.IsNullOrEmpty(FFMpegPath) || !File.Exists(FFMpegPath))
                {
                    return false;
                }

                // Invariant culture keeps a decimal point in fractional rates such as 29.97 on
                // machines whose culture would write a comma.
                string fpsStr = _targetFps.ToString(CultureInfo.InvariantCulture);
                // ffmpeg reads headerless BGR frames from stdin and splits them purely by byte
                // count, so every frame written must be exactly width times height times 3 bytes
                // at the accepted capture size.
                string commonInput =
                    $"-f rawvideo -pixel_format bgr24 -video_size {_captureFrameWidth}x{_captureFrameHeight} -framerate {fpsStr} -i - ";

                // Low-latency H.264 encode written to an MPEG-TS sink.
                string args = commonInput +
                    "-an " +
                    "-c:v libx264 -preset veryfast -tune zerolatency -pix_fmt yuv420p " +
                    "-f mpegts " +
                    $"-y \"{tsPath}\"";

                // The arguments write no audio track and overwrite an existing output file with
                // -y; libx264 runs with zerolatency tuning and yuv420p output.
                var startInfo = new ProcessStartInfo(FFMpegPath)
                {
                    Arguments = args,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardInput = true,
                    RedirectStandardError = true,
                };

                _ffmpegProcess = new Process { StartInfo = startInfo };
                // stderr is redirected and drained asynchronously, with its lines discarded; an
                // undrained stderr pipe could fill up and stall ffmpeg.
                _ffmpegProcess.ErrorDataReceived += (s, e) => { };
                _ffmpegProcess.Start();
                _ffmpegProcess.BeginErrorReadLine();
                // Frames go to the raw base stream, bypassing the text writer's encoding.
                _ffmpegStdin = _ffmpegProcess.StandardInput.BaseStream;
                // This catches only an ffmpeg that has already exited at this instant; a later
                // exit shows up as a failed write in WriteFrameToSink.
                if (_ffmpegProcess.HasExited)
                    return false;
                return true;
            }
            catch (Exception ex)
            {
                MitarenLogger.LogEvent($"[VideoRecorder] ffmpeg pipe start failed: {ex.Message}");
                try { _ffmpegProcess?.Dispose(); } catch { }
                _ffmpegProcess = null;
                _ffmpegStdin = null;
                return false;
            }
        }

        /// <summary>
        /// Sends one frame to whichever sink StartRecording chose. On the ffmpeg path, a failed
        /// write marks the pipe broken and later frames are dropped, while the writer thread keeps
        /// counting them.
        /// </summary>
        private void WriteFrameToSink(Mat frame)
        {
            if (!_usingFFmpegPipe)
            {
                _videoWriter.Write(frame);
                return;
            }

            if (_pipeBroken) return;

            try
            {
                int width = frame.Cols;
                int height = frame.Rows;
                // Packed BGR size: a 640x480 frame gives rowBytes 1920 and totalBytes 921600,
                // exactly the frame size ffmpeg expects.
                int rowBytes = width * 3;
                int totalBytes = rowBytes * height;
                if (_frameBuffer == null || _frameBuffer.Length != totalBytes)
                    _frameBuffer = new byte[totalBytes];

                // Step is the byte distance between the starts of consecutive rows, which exceeds
                // width times 3 when rows are padded.
                long step = frame.Step();
                if (step == rowBytes)
                {
                    // Packed contiguous rows: bulk-copy directly.
                    Marshal.Copy(frame.Data, _frameBuffer, 0, totalBytes);
                }
                else
                {
                    // Padded rows: strip the row padding.
                    IntPtr src = frame.Data;
                    for (int r = 0; r < height; r++)
                    {
                        Marshal.Copy(src, _frameBuffer, r * rowBytes, rowBytes);
                        src = IntPtr.Add(src, (int)step);
                    }
                }

                _ffmpegStdin.Write(_frameBuffer, 0, totalBytes);
            }
            catch (Exception ex)
            {
                _pipeBroken = true;
                MitarenLogger.LogEvent($"[VideoRecorder] ffmpeg pipe write failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Order matters. Clearing _isRecording stops the preview thread from handing over frames.
        /// The writer thread is then joined without a timeout, so no write races with closing the
        /// sink. With no recording running, this only resets flags and the last frame.
        /// </summary>
        public void StopRecording()
        {
            try
            {
                MitarenLogger.LogEvent("[VideoRecorder] StopRecording");
                _isRecording = false;
                _hasFrame = false;
                _threadStopEvent.Set();

                _writerThread?.Join();
                _writerThread = null;

                // Reset so the next recording's writer thread does not exit at once.
                _threadStopEvent.Reset();

                if (_usingFFmpegPipe)
                {
                    // Close stdin so ffmpeg sees EOF and finalizes the output.
                    try { _ffmpegStdin?.Flush(); } catch { }
                    try { _ffmpegStdin?.Close(); } catch { }

                    try
                    {
                        // Waits up to 15 seconds for ffmpeg to exit after EOF, then kills it and
                        // waits up to 3 seconds more.
                        if (_ffmpegProcess != null && !_ffmpegProcess.WaitForExit(15000))
                        {
                            // ffmpeg is stuck finalizing — kill it so the next Start is not blocked.
                            _ffmpegProcess.Kill();
                            _ffmpegProcess.WaitForExit(3000);
                        }
                    }
                    catch { }

                    try { _ffmpegProcess?.Dispose(); } catch { }
                    _ffmpegProcess = null;
                    _ffmpegStdin = null;
                    _usingFFmpegPipe = false;
                }
                else
                {
                    _videoWriter?.Release();
                    _videoWriter?.Dispose();
                    _videoWriter = null;
                }

                // Replaced with an empty Mat so the next recording neither repeats nor thumbnails
                // a frame from this one.
                _lastWrittenFrame?.Dispose();
                _lastWrittenFrame = new Mat();
            }
            catch (Exception ex)
            {
                MitarenLogger.LogEvent($"[VideoRecorder] StopRecording ERROR: {ex.Message}");
                Error = "error in StopRecording: " + ex.Message;
            }
        }

        /// <summary>
        /// Writer thread: it wakes about every millisecond and writes at most one frame per pass,
        /// keeping framesWritten in step with elapsed seconds times fps on its own clock.
        /// </summary>
        private void AddCameraFrameToRecordingThread()
        {
            double fps = _targetFps;
            long framesWritten = 0;
            Stopwatch sw = null; // deferred until first frame is ready
            long thumbnailIndex = 0;
            // First thumbnail at 3 s, then every 60 s.
            double nextThumbnailTickSeconds = LiveThumbnailPosterSeconds;

            while (!_threadStopEvent.Wait(1))
            {
                // Don't write or count elapsed time until a real camera frame is available
                if (sw == null)
                {
                    // Until the preview thread hands over a frame, nothing is written and the
                    // clock does not run, so camera start-up delay is not filled with repeated
                    // frames.
                    if (!_hasFrame) continue;
                    lock (_frameLock)
                    {
                        // If the shared Mat is still empty, the clock starts anyway with
                        // framesWritten at 0.
                        if (!_capturedFrame.Empty())
                        {
                            WriteFrameToSink(_capturedFrame);
                            _capturedFrame.CopyTo(_lastWrittenFrame);
                            _hasFrame = false;
                            framesWritten = 1;
                        }
                    }
                    // Start the clock AFTER the first write so we don't immediately
                    // try to "catch up" by writing the same frame to fill elapsed time.
                    sw = Stopwatch.StartNew();
                    // Set even if nothing was written, so WaitForFirstFrame returns true once this
                    // branch has run.
                    _firstFrameWritten.Set();
                    continue;
                }

                double elapsedSeconds = sw.Elapsed.TotalSeconds;
                // After the first thumbnail the next tick is set to 60 seconds, and each later one
                // adds 60, giving 3, 60, 120, 180. A late pass still takes one thumbnail per tick.
                if (_thumbnailDir != null
                    && elapsedSeconds >= nextThumbnailTickSeconds
                    && !_lastWrittenFrame.Empty())
                {
                    thumbnailIndex++;
                    WriteLiveThumbnail(_lastWrittenFrame, thumbnailIndex);
                    nextThumbnailTickSeconds = thumbnailIndex == 1
                        ? LiveThumbnailIntervalSeconds
                        : nextThumbnailTickSeconds + LiveThumbnailIntervalSeconds;
                }

                // Frames due by now: at 30 fps and 0.5 s elapsed, targetFrames is 15. If 12 have
                // been written, one frame is written on this pass and the rest on the following
                // passes.
                long targetFrames = (long)(elapsedSeconds * fps);
                if (framesWritten < targetFrames)
                {
                    // A fresh camera frame is preferred; otherwise the last written frame is
                    // repeated, so the file keeps the target rate when the camera delivers fewer
                    // frames than fps.
                    if (_hasFrame)
                    {
                        lock (_frameLock)
                        {
                            if (!_capturedFrame.Empty())
                            {
                                WriteFrameToSink(_capturedFrame);
                                _capturedFrame.CopyTo(_lastWrittenFrame);
                                _hasFrame = false;
                                framesWritten++;
                            }
                        }
                    }
                    else if (!_lastWrittenFrame.Empty())
                    {
                        // Duplicate the last real frame.
                        // Only 1 duplicate is written per loop iteration, so we never
                        // fill a long gap in one shot.
                        WriteFrameToSink(_lastWrittenFrame);
                        framesWritten++;
                    }
                }
            }
        }

        /// <summary>
        /// Save a small JPEG of the current frame in the
        /// Thumbnails directory alongside the recording.
        /// </summary>
        private void WriteLiveThumbnail(Mat frame, long index)
        {
            try
            {
                int targetWidth = LiveThumbnailWidth;
                // Keeps the frame's aspect ratio at 320 pixels wide: 1280x720 gives
                // round(320*720/1280) = 180. A zero width or a non-positive result uses 240.
                int targetHeight = frame.Width > 0
                    ? (int)System.Math.Round(targetWidth * (double)frame.Height / frame.Width)
                    : 240;
                if (targetHeight <= 0) targetHeight = 240;

                using (var resized = new Mat())
                {
                    Cv2.Resize(frame, resized, new Size(targetWidth, targetHeight), 0, 0, InterpolationFlags.Linear);
                    // Files are numbered by index, as thumbnail1.jpg, thumbnail2.jpg and so on.
                    string outPath = Path.Combine(_thumbnailDir, "thumbnail" + index + ".jpg");
                    Cv2.ImWrite(outPath, resized);
                }
            }
            catch
            {
                // Thumbnails are best-effort. A failure here should never
                // interrupt a recording.
            }
        }
    }

    /// <summary>
    /// Carries the name of a capture device that could not be found; DeviceName is set only by the
    /// overloads that take it and is null otherwise.
    /// </summary>
    public class DeviceNotFoundException : Exception
    {
        public string DeviceName { get; }

        public DeviceNotFoundException()
        {
        }

        public DeviceNotFoundException(string message) : base(message)
        {
        }

        public DeviceNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public DeviceNotFoundException(string message, string deviceName) : base(message)
        {
            this.DeviceName = deviceName;
        }

        public DeviceNotFoundException(string message, Exception innerException, string deviceName) : base(message, innerException)
        {
            this.DeviceName = deviceName;
        }
    }

    /// <summary>
    /// ThrowHelper throws this when a recording is started without an open camera.
    /// </summary>
    public class VideoCaptureNotReadyException : Exception
    {
        public VideoCaptureNotReadyException()
        {
        }

        public VideoCaptureNotReadyException(string message) : base(message)
        {
        }

        public VideoCaptureNotReadyException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    internal static class ThrowHelper
    {
        /// <summary>
        /// Always throws. The message names the device and appends the names of all DirectShow
        /// video input devices, comma separated, as in Device: 'X' failed: Cam A, Cam B.
        /// </summary>
        public static void ThrowDeviceNotFoundException(string deviceName)
        {
            var stringBuilder = new System.Text.StringBuilder($"Device: '{deviceName}' failed: ");
            string[] deviceList = DirectShowLib.DsDevice.GetDevicesOfCat(DirectShowLib.FilterCategory.VideoInputDevice).Select(x => x.Name).ToArray();
            stringBuilder.Append(string.Join(", ", deviceList));
            throw new DeviceNotFoundException(stringBuilder.ToString(), null, deviceName);
        }

        public static void ThrowVideoCaptureNotReadyException()
        {
            throw new VideoCaptureNotReadyException();
        }
    }
}
