/*
 * Enumerates DirectShow audio and video capture devices and chooses a capture resolution for one
 * named camera. Both device lists leave out Meta Quest and Oculus entries, and the audio list also
 * drops malformed names. Init must run after construction: it finds the first video device whose
 * name matches, keeps it and its index, and then probes its capture pin through
 * GetAllAvailableResolution to pick the mode closest to 1280x720. The matched DsDevice is kept
 * until Dispose releases it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using DirectShowLib;
using static System.Net.Mime.MediaTypeNames;

namespace RecorderLibrary
{
    public class Camera : IDisposable
    {
        /// <summary>
        /// Compared case-insensitively against enumerated video device names in Init.
        /// </summary>
        private readonly string _deviceName;
        private DsDevice _device;
        /// <summary>
        /// Set only by Init, and only when at least one resolution was probed; otherwise stays 0.
        /// </summary>
        public int ResolutionWidth;
        public int ResolutionHeight;
        /// <summary>
        /// Position of the matched device in the VideoInputDevice enumeration taken during Init.
        /// </summary>
        public int DeviceIndex { get; private set; }
        private const int TargetWidth = 1280;
        private const int TargetHeight = 720;

        public Camera(string deviceName)
        {
            _deviceName = deviceName;
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }
        ~Camera()
        {
            Dispose(false);
        }

        /// <summary>
        /// Only the explicit Dispose path releases _device; the finalizer passes false and touches
        /// no managed objects.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _device?.Dispose();
            }
        }

        public class VideoDevice
        {
            public string Name;
        }

        public class AudioDevice
        {
            public string Name;
        }

        public class Resolution
        {
            public int Width;
            public int Height;
        }

        /// <summary>
        /// デバイスの一覧取得
        /// </summary>
        public static List<AudioDevice> GetAudioDevices()
        {
            DsDevice[] audioDevices = DsDevice.GetDevicesOfCat(FilterCategory.AudioInputDevice);
            List<AudioDevice> audioNames = new List<AudioDevice>();
            foreach (var device in audioDevices)
            {
                // Meta Quest and Oculus headset devices are left out of both the audio and video
                // lists.
                if (IsMetaOculusDevice(device.Name))
                    continue;
                // Filter out erroneous audio device entries (GUIDs, punctuation-only names, etc.)
                // so they don't appear in the device list.
                if (IsErroneousAudioDevice(device.Name))
                    continue;
                audioNames.Add(new AudioDevice { Name = device.Name });
            }
            return audioNames;
        }

        /// <summary>
        /// カメラデバイスの一覧取得
        /// </summary>
        public static List<VideoDevice> GetVideoDevices()
        {
            DsDevice[] videoDevices = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
            List<VideoDevice> videoNames = new List<VideoDevice>();
            foreach (var device in videoDevices)
            {
                if (IsMetaOculusDevice(device.Name))
                    continue;
                videoNames.Add(new VideoDevice { Name = device.Name });
            }
            return videoNames;
        }

        /// <summary>
        /// Detects bogus enumeration entries (e.g. names beginning with a GUID such as
        /// “{938682A0-…}” or “3df6d61d-e9a7-…”, very short or punctuation-only names).
        /// </summary>
        public static bool IsErroneousAudioDevice(string deviceName)
        {
            // Null, empty or whitespace-only names count as erroneous.
            if (string.IsNullOrWhiteSpace(deviceName))
                return true;

            // Checks run on the trimmed name, so " a " becomes "a", has length 1 and is rejected.
            string trimmed = deviceName.Trim();

            // Very short names that are clearly not human names
            if (trimmed.Length < 2)
                return true;

            // A name that begins with a GUID (with optional opening brace)
            // is a device enumeration artefact, never a real microphone name.
            if (Regex.IsMatch(trimmed, @"^\{?[0-9a-fA-F]{8}-[0-9a-fA-F]{4}-"))
                return true;

            // Strings that are ALL non-alphanumeric characters (e.g. “{}” or “---”)
            if (trimmed.All(c => !char.IsLetterOrDigit(c)))
                return true;

            return false;
        }

        /// <summary>
        /// Matches case-insensitively anywhere in the name; null or empty names return false here.
        /// </summary>
        private static bool IsMetaOculusDevice(string deviceName)
        {
            if (string.IsNullOrEmpty(deviceName))
                return false;
            string lower = deviceName.ToLowerInvariant();
            return lower.Contains("meta quest") || lower.Contains("oculus") || lower.Contains("meta virtual");
        }

        /// <summary>
        /// Cameraのデバイス番号を初期化
        /// </summary>
        public void Init()
        {
            var devices = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
            for (int i = 0; i < devices.Length; i++)
            {
                // The first match wins, so when two devices share a name, the one with the lower
                // index is used.
                if (devices[i].Name.Equals(_deviceName, StringComparison.InvariantCultureIgnoreCase))
                {
                    _device = devices[i];
                    DeviceIndex = i;
                    break;
                }
            }

            // _device is still null only when no enumerated name matched.
            if (_device == null)
            {
                ThrowHelper.ThrowDeviceNotFoundException(_deviceName);
            }

            var supportedResolutions = GetAllAvailableResolution(_device);

            // With no probed resolutions, ResolutionWidth and ResolutionHeight keep their earlier
            // values.
            if (supportedResolutions.Count > 0)
            {
                Resolution bestResolution = supportedResolutions[0];
                // Distance is the sum of the width and height gaps; 1920x1080 scores 640+360=1000
                // and 640x480 scores 640+240=880, so 640x480 wins over 1920x1080.
                int bestDiff = Math.Abs(bestResolution.Width - TargetWidth) + Math.Abs(bestResolution.Height - TargetHeight);

                foreach (var res in supportedResolutions)
                {
                    int diff = Math.Abs(res.Width - TargetWidth) + Math.Abs(res.Height - TargetHeight);
                    // Strict less-than keeps the earliest of several equally close resolutions.
                    if (diff < bestDiff)
                    {
                        bestResolution = res;
                        bestDiff = diff;
                    }
                }
                ResolutionWidth = bestResolution.Width;
                ResolutionHeight = bestResolution.Height;
            }
        }

        /// <summary>
        /// カメラの解像度一覧取得
        /// </summary>
        public List<Resolution> GetAllAvailableResolution(DsDevice device)
        {
            // Stays empty and is returned when there is no capture pin or any step throws.
            var resolutions = new List<Resolution>();

            IFilterGraph2 filterGraph = null;
            IBaseFilter sourceFilter = null;
            IPin pin = null;
            IEnumMediaTypes mediaTypeEnum = null;

            try
            {
                // Highest bit depth seen so far; only formats at this depth are kept.
                var maxBit = 0;
                filterGraph = new FilterGraph() as IFilterGraph2;

                filterGraph.AddSourceFilterForMoniker(device.Mon, null, device.Name, out sourceFilter);

                // Uses the first pin in the capture category.
                pin = DsFindPin.ByCategory(sourceFilter, PinCategory.Capture, 0);

                if (pin == null) return resolutions;

                var tempConverts = new List<Resolution>();

                var videoInfo = new VideoInfoHeader();
                var videoInfo2 = new VideoInfoHeader2();

                pin.EnumMediaTypes(out mediaTypeEnum);

                var mediaTypes = new AMMediaType[1];
                var fetched = IntPtr.Zero;

                mediaTypeEnum.Next(1, mediaTypes, fetched);

                // Reads one media type per Next call into the single-element array until the slot
                // is null.
                while (mediaTypes[0] != null)
                {
                    // VideoInfo2 formats are read into their own struct, and only the bitmap
                    // header is copied, so later code reads videoInfo alone. Other format types
                    // are read with the VideoInfo layout.
                    if (mediaTypes[0].formatType == FormatType.VideoInfo2)
                    {
                        Marshal.PtrToStructure(mediaTypes[0].formatPtr, videoInfo2);
                        videoInfo.BmiHeader = videoInfo2.BmiHeader;
                    }
                    else
                    {
                        Marshal.PtrToStructure(mediaTypes[0].formatPtr, videoInfo);
                    }

                    // Entries with a zero header size or bit count are skipped.
                    if (videoInfo.BmiHeader.Size != 0 && videoInfo.BmiHeader.BitCount != 0)
                    {
                        // A deeper format clears the earlier list. For example, 16-bit 640x480
                        // followed by 24-bit 1280x720 leaves only 1280x720. Equal-depth entries
                        // accumulate, so a size can appear more than once.
                        if (videoInfo.BmiHeader.BitCount > maxBit)
                        {
                            tempConverts.Clear();
                            maxBit = videoInfo.BmiHeader.BitCount;
                        }
                        tempConverts.Add(new Resolution { Width = videoInfo.BmiHeader.Width, Height = videoInfo.BmiHeader.Height});
                    }
                    mediaTypeEnum.Next(1, mediaTypes, fetched);
                }
                return tempConverts;
            }
            catch (Exception)
            {
                return resolutions;
            }
            finally
            {
                // Runs on the early return and on exceptions as well, releasing the COM objects in
                // reverse order of acquisition.
                if (mediaTypeEnum != null) Marshal.ReleaseComObject(mediaTypeEnum);
                if (pin != null) Marshal.ReleaseComObject(pin);
                if (sourceFilter != null) Marshal.ReleaseComObject(sourceFilter);
                if (filterGraph != null) Marshal.ReleaseComObject(filterGraph);
            }
        }
    }
}
