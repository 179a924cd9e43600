// Stand-in for the WinRT Windows.Media.Capture, .Capture.Frames and .Devices types (no WinRT projection
// for net48 is served). The camera is a device and is not rebuilt: no frame source is found and
// initializing a capture fails, so callers take their "no device" paths.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Media.Capture;
using Windows.Media.Capture.Frames;
using Windows.Media.Devices;
using Windows.Media.MediaProperties;
using Windows.Storage;

namespace Windows.Media.Capture
{
    public enum MediaStreamType
    {
        VideoPreview,
        VideoRecord
    }

    public enum StreamingCaptureMode
    {
        AudioAndVideo
    }

    public enum PhotoCaptureSource
    {
        VideoPreview
    }

    public class MediaCaptureInitializationSettings
    {
        public string AudioDeviceId { get; set; }

        public string VideoDeviceId { get; set; }

        public StreamingCaptureMode StreamingCaptureMode { get; set; }

        public PhotoCaptureSource PhotoCaptureSource { get; set; }

        public MediaFrameSourceGroup SourceGroup { get; set; }
    }

    public class MediaCaptureFailedEventArgs : EventArgs
    {
        public MediaCaptureFailedEventArgs(string message) { Message = message; }

        public string Message { get; }
    }

    public delegate void MediaCaptureFailedEventHandler(MediaCapture sender, MediaCaptureFailedEventArgs errorEventArgs);

    public delegate void RecordLimitationExceededEventHandler(MediaCapture sender);

    public sealed class LowLagMediaRecording
    {
        /// <summary>
        /// These complete at once and write nothing to the file.
        /// </summary>
        public Task StartAsync() => Task.CompletedTask;

        public Task StopAsync() => Task.CompletedTask;

        public Task FinishAsync() => Task.CompletedTask;
    }

    public sealed class MediaCapture : IDisposable
    {
        /// <summary>
        /// Never raised here; in WinRT it reports errors during capture.
        /// </summary>
        public event MediaCaptureFailedEventHandler Failed;

        public event RecordLimitationExceededEventHandler RecordLimitationExceeded;

        public VideoDeviceController VideoDeviceController { get; } = new VideoDeviceController();

        public Task InitializeAsync(MediaCaptureInitializationSettings settings)
        {
            throw new InvalidOperationException("No capture device is available: " + settings?.VideoDeviceId);
        }

        public Task StopPreviewAsync() => Task.CompletedTask;

        public Task<LowLagMediaRecording> PrepareLowLagRecordToStorageFileAsync(MediaEncodingProfile encodingProfile, StorageFile file)
        {
            throw new InvalidOperationException("The capture was not initialized");
        }

        public void Dispose() { }
    }
}

namespace Windows.Media.Capture.Frames
{
    public sealed class MediaFrameSourceInfo
    {
        public MediaStreamType MediaStreamType { get; set; }

        public DeviceInformation DeviceInformation { get; set; }
    }

    public sealed class MediaFrameSourceGroup
    {
        public string Id { get; set; }

        public string DisplayName { get; set; }

        public IReadOnlyList<MediaFrameSourceInfo> SourceInfos { get; set; } = new List<MediaFrameSourceInfo>();

        public static Task<IReadOnlyList<MediaFrameSourceGroup>> FindAllAsync()
        {
            return Task.FromResult<IReadOnlyList<MediaFrameSourceGroup>>(new List<MediaFrameSourceGroup>());
        }
    }
}

namespace Windows.Media.Devices
{
    public sealed partial class MediaDeviceControlCapabilities
    {
        public bool Supported { get; set; }
    }

    public sealed partial class MediaDeviceControl
    {
        public MediaDeviceControlCapabilities Capabilities { get; } = new MediaDeviceControlCapabilities();
    }

    public sealed class HdrVideoControl
    {
        public bool Supported { get; set; }
    }

    public sealed class VideoDeviceController
    {
        public MediaDeviceControl Brightness { get; } = new MediaDeviceControl();
        public MediaDeviceControl Contrast { get; } = new MediaDeviceControl();
        public MediaDeviceControl Exposure { get; } = new MediaDeviceControl();
        public MediaDeviceControl Focus { get; } = new MediaDeviceControl();
        public MediaDeviceControl Hue { get; } = new MediaDeviceControl();
        public MediaDeviceControl Pan { get; } = new MediaDeviceControl();
        public MediaDeviceControl WhiteBalance { get; } = new MediaDeviceControl();
        public MediaDeviceControl Zoom { get; } = new MediaDeviceControl();
        public MediaDeviceControl BacklightCompensation { get; } = new MediaDeviceControl();
        public HdrVideoControl HdrVideoControl { get; } = new HdrVideoControl();

        public IReadOnlyList<IMediaEncodingProperties> GetAvailableMediaStreamProperties(MediaStreamType mediaStreamType)
        {
            // Always empty, so no stream format is offered.
            return new List<IMediaEncodingProperties>();
        }

        public Task SetMediaStreamPropertiesAsync(MediaStreamType mediaStreamType, IMediaEncodingProperties mediaEncodingProperties)
        {
            // The properties are ignored and nothing is applied.
            return Task.CompletedTask;
        }
    }
}
