/*
 * Records audio from either a waveIn capture device or a WASAPI loopback of a render endpoint,
 * keeps it as WAV in a memory stream, and on stop encodes it to a 128 kbps MP3 file. The
 * constructor lists active capture endpoints and then render endpoints in AudioDevices.
 * SetAudioSource resolves a name to one of them: render endpoints switch on loopback mode, while
 * capture names are mapped to a waveIn index through a name-matching table that is shared across
 * instances. StartRecording opens the chosen source, writes each captured buffer through a
 * WaveFileWriter into the memory stream and raises AudioLevelChanged with the buffer's peak.
 * StopRecording tears the sources down, runs the conversion, reports through OnRecorderEvent and
 * ExportFinished, and then disposes the writer and stream; it acts only on its first call.
 */
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using NAudio.Lame;
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RecorderLibrary
{
    /// <summary>
    /// Holds one record/stop cycle per instance: StopRecording sets _disposed, and every later call
    /// to it returns at once.
    /// </summary>
    internal class VideoAudioRecorder
    {
        /// <summary>
        /// ConvertFile passes only a message text, so param stays null for every event raised in
        /// this class.
        /// </summary>
        public  delegate void RecorderEventDelegate(string strEvent, object param = null);
        public event RecorderEventDelegate OnRecorderEvent;

        /// <summary>
        /// Raised from inside the DataAvailable handlers, so subscribers run on the capture
        /// callback's thread. The waveIn path yields at most 1 (32768/32768), and the loopback path
        /// clamps to 1.
        /// </summary>
        public event Action<float> AudioLevelChanged;   // normalised 0–1

        private SampleAggregator sampleAggregator; 
        private WaveInEvent sourceStream;
        private DirectSoundOut waveOut;
        private WaveFileWriter waveWriter;
        private BufferedWaveProvider waveProvider;
        /// <summary>
        /// Set only on the loopback path and stays null when recording through waveIn.
        /// </summary>
        private WasapiCapture capture; // For loopback recording
        /// <summary>
        /// In-memory WAV written by waveWriter and read back by ConvertWavToMp3. StopRecording
        /// disposes it after the conversion.
        /// </summary>
        private MemoryStream wavStream;
        /// <summary>
        /// Assigned at the start of StartRecording before the path is chosen, so both paths export
        /// to the same target.
        /// </summary>
        private string strExportMp3FileName;
        private bool _disposed = false;
        /// <summary>
        /// Seeded by the constructor with the first capture name, overwritten by SetAudioSource,
        /// and used afterwards only in log lines.
        /// </summary>
        private string _selectedAudioSourceName; // Track selected device
        /// <summary>
        /// Also the endpoint whose volume VolumeControl adjusts; in capture mode it stays null when
        /// SetAudioSource found no matching name.
        /// </summary>
        private MMDevice _selectedMMDevice;       // Selected capture device (null for loopback)  
        private bool _isLoopbackMode = false;     // True = loopback, bypasses WaveIn
        /// <summary>
        /// SetAudioSource strips this before matching, so "System Audio - Speakers" is compared as
        /// "Speakers" as well as in full.
        /// </summary>
        public const string LoopbackPrefix = "System Audio - ";
        private double[] AudioValues;
        /// <summary>
        /// Filled once in the constructor from active endpoints only, with blank-named entries left
        /// out, so later plug or unplug changes are not seen.
        /// </summary>
        public readonly MMDevice[] AudioDevices;  // MMDevice capture devices first, then loopback devices
        private Dictionary<MMDevice, string> _friendlyNames = new Dictionary<MMDevice, string>();
        /// <summary>
        /// Caches each name per device object. A failed DeviceFriendlyName read is cached as empty
        /// and not retried; null returns empty without caching.
        /// </summary>
        private string FriendlyNameOf(MMDevice device)
        {
            if (device == null) return string.Empty;
            if (_friendlyNames.TryGetValue(device, out string cached)) return cached;
            try
            {
                cached = device.DeviceFriendlyName;
            }
            catch
            {
                cached = string.Empty;
            }
            _friendlyNames[device] = cached;
            return cached;
        }
        /// <summary>
        /// Keys are capture friendly names compared case-insensitively, and values are waveIn
        /// device numbers; it may be the same object as the shared cache.
        /// </summary>
        private Dictionary<string, int> _deviceMapping; // Maps device name to NAudio index
        private bool _mappingInitialized = false;

        // SHARED mapping cache across all instances to prevent bouncing
        private static Dictionary<string, int> _sharedDeviceMapping = null;
        /// <summary>
        /// Cache key for the shared mapping: the cache is reused only while WaveIn.DeviceCount
        /// still equals this value, and -1 means nothing is cached yet.
        /// </summary>
        private static int _sharedMappingDeviceCount = -1;
        private static readonly object _sharedMappingLock = new object();

        // Debug logging
        private static string _logPath = null;
        /// <summary>
        /// Serialises file appends between threads, because logging runs from both the caller's
        /// thread and the capture callbacks.
        /// </summary>
        private static readonly object _logLock = new object();

        int _DeviceIndex = 0;
        /// <summary>
        /// The getter writes back 0 whenever the stored index falls outside the current waveIn
        /// range, and logs every read. For example, a stored 3 with two waveIn devices returns 0
        /// and stores 0; with no waveIn devices it always yields 0.
        /// </summary>
        public int DeviceIndex
        {
            get
            {
                // Ensure DeviceIndex is valid
                if (_DeviceIndex < 0 || _DeviceIndex >= WaveIn.DeviceCount)
                {
                    _DeviceIndex = 0;
                }
                
                LogDebug(string.Format("DeviceIndex getter returning: {0}", _DeviceIndex));
                return _DeviceIndex;
            }
            set
            {
                LogDebug(string.Format("DeviceIndex setter: old={0}, new={1}", _DeviceIndex, value));
                _DeviceIndex = value;
            }
        }

        /// <summary>
        /// Null until VolumeControl runs after a waveIn start, so setting MicrophoneLevel earlier
        /// only records the value.
        /// </summary>
        private AudioEndpointVolume _endpointVolume; // WASAPI endpoint volume control

        /// <summary>
        /// Stored as a percentage and applied as value/100, so 75 becomes a scalar of 0.75.
        /// </summary>
        private double desiredVolume = 100; // Default mic volume (0–100)

        public List<MMDevice> GetInputDevices()
        {
            // Returns a new list on each call, so callers can change it without touching
            // AudioDevices.
            return AudioDevices.ToList();   // capture endpoints followed by loopback endpoints
        }

        /// <summary>
        /// Initializes the device mapping between MMDevice and NAudio indices
        /// </summary>
        private void InitializeDeviceMapping()
        {
            // The per-instance flag stops every rebuild after the first, even if devices change
            // later during the instance's life.
            if (_mappingInitialized) return;

            // Read once and used both to size the name table and as the shared-cache key saved at
            // the end.
            int naudioDeviceCount = WaveIn.DeviceCount;

            // CHECK CACHED MAPPING FIRST: Use cached mapping if available
            lock (_sharedMappingLock)
            {
                // Reuse shares the same dictionary object, so every instance reading the cache
                // looks at one table.
                if (_sharedDeviceMapping != null && _sharedMappingDeviceCount == naudioDeviceCount)
                {
                    _deviceMapping = _sharedDeviceMapping;
                    _mappingInitialized = true;
                    LogDebug(string.Format("InitializeDeviceMapping: reused cached mapping ({0} entries)",
                        _deviceMapping.Count));
                    return; // Exit early with cached mapping
                }
            }

            // The case-insensitive comparer lets GetNAudioIndexForDevice find keys whatever casing
            // the caller passes.
            _deviceMapping = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);

            try
            {
                LogDebug("InitializeDeviceMapping: Starting device mapping initialization");
                LogDebug(string.Format("MMDevices count: {0}, NAudio WaveIn count: {1}", AudioDevices.Length, naudioDeviceCount));

                // Get NAudio device info
                var naudioDeviceInfo = new string[naudioDeviceCount];
                // A waveIn index whose capabilities cannot be read gets an empty name, which never
                // satisfies the exact or partial tests but can still be handed out in the fallback
                // pass.
                for (int i = 0; i < naudioDeviceCount; i++)
                {
                    try
                    {
                        var capabilities = WaveIn.GetCapabilities(i);
                        naudioDeviceInfo[i] = capabilities.ProductName;
                        LogDebug(string.Format("NAudio[{0}]: '{1}' Channels={2}", i, capabilities.ProductName, capabilities.Channels));
                    }
                    catch (Exception ex)
                    {
                        naudioDeviceInfo[i] = string.Empty;
                        LogDebug(string.Format("NAudio[{0}]: Error getting capabilities - {1}", i, ex.Message));
                    }
                }

                // Get MMDevice (capture) info
                for (int i = 0; i < AudioDevices.Length; i++)
                {
                    // This loop only logs; the mapping below uses capture endpoints only, because
                    // loopback sources bypass waveIn.
                    LogDebug(string.Format("MMDevice[{0}]: '{1}' ID='{2}'", i, FriendlyNameOf(AudioDevices[i]), AudioDevices[i].ID));
                }

                // STRATEGY: Create mapping based on exact name matches first, then fuzzy matches
                var mmCaptureDevices = AudioDevices
                    .Where(d => d.DataFlow == DataFlow.Capture).ToList();

                // 1. First pass: exact name matching
                foreach (var mmDevice in mmCaptureDevices)
                {
                    var mmName = FriendlyNameOf(mmDevice);
                    for (int i = 0; i < naudioDeviceCount; i++)
                    {
                        // waveIn product names are limited to 31 characters by the WAVEINCAPS
                        // structure, so long endpoint names usually fail here and fall through to
                        // the partial pass. Only the first equal index is taken.
                        if (string.Equals(mmName, naudioDeviceInfo[i], StringComparison.InvariantCultureIgnoreCase))
                        {
                            _deviceMapping[mmName] = i;
                            LogDebug(string.Format("EXACT MATCH: '{0}' -> NAudio[{1}]", mmName, i));
                            break;
                        }
                    }
                }

                // 2. Second pass: partial/fuzzy matching for unmapped devices
                foreach (var mmDevice in mmCaptureDevices)
                {
                    // Devices with identical friendly names share one key, so only the first of
                    // them ends up with its own index.
                    var mmName = FriendlyNameOf(mmDevice);
                    if (_deviceMapping.ContainsKey(mmName)) continue; // Already mapped

                    // Try to find a match by looking for key words
                    for (int i = 0; i < naudioDeviceCount; i++)
                    {
                        // Skipping indices already assigned keeps two endpoints from landing on
                        // the same waveIn device in this pass.
                        if (_deviceMapping.ContainsValue(i)) continue; // NAudio device already used

                        var naudioName = naudioDeviceInfo[i];
                        // The first waveIn index in ascending order that passes the partial test
                        // wins, even if a later index would match better.
                        if (IsPartialMatch(mmName, naudioName))
                        {
                            _deviceMapping[mmName] = i;
                            LogDebug(string.Format("PARTIAL MATCH: '{0}' -> NAudio[{1}] ('{2}')", mmName, i, naudioName));
                            break;
                        }
                    }
                }

                // 3. Assign remaining devices to unused NAudio slots (fallback)
                var unmappedMMDevices = mmCaptureDevices
                    .Where(d => !_deviceMapping.ContainsKey(FriendlyNameOf(d))).ToList();
                // Pairs leftover devices in enumeration order with the lowest free indices. For
                // example, with capture devices A, B, C and waveIn 0–2, an exact match A→1 leaves
                // B→0 and C→2. Devices beyond the free slots stay unmapped.
                var usedNAudioIndices = new HashSet<int>(_deviceMapping.Values);

                for (int i = 0; i < unmappedMMDevices.Count; i++)
                {
                    for (int j = 0; j < naudioDeviceCount; j++)
                    {
                        if (!usedNAudioIndices.Contains(j))
                        {
                            _deviceMapping[FriendlyNameOf(unmappedMMDevices[i])] = j;
                            usedNAudioIndices.Add(j);
                            LogDebug(string.Format("FALLBACK MAPPING: '{0}' -> NAudio[{1}]", FriendlyNameOf(unmappedMMDevices[i]), j));
                            break;
                        }
                    }
                }

                LogDebug("Device mapping completed:");
                foreach (var mapping in _deviceMapping)
                {
                    LogDebug(string.Format("  '{0}' -> NAudio[{1}]", mapping.Key, mapping.Value));
                }

                _mappingInitialized = true;
            }
            catch (Exception ex)
            {
                // The fallback pairs AudioDevices position i with waveIn i up to the smaller
                // count; unlike the main path, this can include render endpoints.
                LogDebug("ERROR in InitializeDeviceMapping: " + ex.Message);
                // Fallback: simple sequential mapping
                _deviceMapping = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
                for (int i = 0; i < AudioDevices.Length && i < naudioDeviceCount; i++)
                {
                    _deviceMapping[FriendlyNameOf(AudioDevices[i])] = i;
                }
                _mappingInitialized = true;
            }

            // SAVE TO SHARED CACHE: Prevent other instances from re-running this expensive operation
            lock (_sharedMappingLock)
            {
                // Written on both the normal and the fallback path, and it replaces any mapping
                // cached for an earlier device count.
                _sharedDeviceMapping = _deviceMapping;
                _sharedMappingDeviceCount = naudioDeviceCount;
            }
        }

        /// <summary>
        /// Checks if a MMDevice and NAudio device name are likely the same physical device
        /// </summary>
        private bool IsPartialMatch(string mmDeviceName, string naudioDeviceName)
        {
            // Tests run in order: containment after cleaning, then two or more shared key words,
            // then a shared known brand; the first success returns true.
            if (string.IsNullOrEmpty(mmDeviceName) || string.IsNullOrEmpty(naudioDeviceName))
                return false;

            // Clean both names
            var cleanMM = CleanDeviceName(mmDeviceName);
            var cleanNAudio = CleanDeviceName(naudioDeviceName);

            // Check if one contains the other (after cleaning)
            if (cleanMM.Contains(cleanNAudio) || cleanNAudio.Contains(cleanMM))
                return true;

            // Extract key words and check for significant overlap
            var mmWords = ExtractKeyWords(cleanMM);
            var naudioWords = ExtractKeyWords(cleanNAudio);

            // Both sides are sets, so this counts distinct shared words; "(realtek high definition
            // audio)" yields {realtek, high, definition}.
            int commonWords = mmWords.Intersect(naudioWords, StringComparer.InvariantCultureIgnoreCase).Count();

            // If they share 2+ key words, likely the same device
            if (commonWords >= 2)
                return true;

            // Special cases for known device patterns
            if (IsBrandMatch(cleanMM, cleanNAudio))
                return true;

            return false;
        }

        /// <summary>
        /// Cleans device name for better matching
        /// </summary>
        private string CleanDeviceName(string deviceName)
        {
            // Lowercases the name, strips each listed prefix and suffix at most once in array
            // order on the running result, then trims. For example, "Line In (USB Audio)" becomes
            // "(usb audio)" and "Headset Microphone" becomes "headset".
            if (string.IsNullOrEmpty(deviceName)) return string.Empty;

            var cleaned = deviceName.ToLowerInvariant();

            // Remove common prefixes/suffixes
            var removePrefixes = new[]
            {
                "microphone ", "line in ", "aux ", "stereo mix"
            };
            var removeSuffixes = new[]
            {
                " microphone", " line in", " aux", " (capture)", " capture"
            };

            foreach (var prefix in removePrefixes)
            {
                if (cleaned.StartsWith(prefix))
                    cleaned = cleaned.Substring(prefix.Length);
            }

            foreach (var suffix in removeSuffixes)
            {
                if (cleaned.EndsWith(suffix))
                    cleaned = cleaned.Substring(0, cleaned.Length - suffix.Length);
            }

            return cleaned.Trim();
        }

        /// <summary>
        /// Extracts significant words from device name
        /// </summary>
        private HashSet<string> ExtractKeyWords(string deviceName)
        {
            // Words of two characters or fewer are dropped along with the stop list; for example,
            // "(usb audio)" yields an empty set.
            if (string.IsNullOrEmpty(deviceName))
                return new HashSet<string>();

            // Common words to ignore
            var commonWords = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase)
            {
                "microphone", "mic", "audio", "device", "input", "capture", "usb", "the", "and", "or", "in", "out"
            };

            // Split and filter meaningful words
            var words = deviceName
                .Split(new[] { ' ', '-', '_', '(', ')', '[', ']', '.' }, StringSplitOptions.RemoveEmptyEntries)
                .Where(word => word.Length > 2 && !commonWords.Contains(word))
                .Select(word => word.ToLowerInvariant());

            return new HashSet<string>(words, StringComparer.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Checks for brand/model matches
        /// </summary>
        private bool IsBrandMatch(string mmDeviceName, string naudioDeviceName)
        {
            var knownBrands = new[] { "realtek", "a4tech", "logitech", "creative", "asus", "msi", "transcreen" };

            foreach (var brand in knownBrands)
            {
                if (mmDeviceName.Contains(brand) && naudioDeviceName.Contains(brand))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Logs debug message to file
        /// </summary>
        private void LogDebug(string message)
        {
            try
            {
                if (_logPath == null)
                {
                    // Resolved lazily to a file beside the executing assembly and then reused for
                    // the life of the process.
                    _logPath = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                        "VideoRecorderDebug.log");
                }

                lock (_logLock)
                {
                    // Each call opens, appends to and closes the file; any I/O error is swallowed
                    // so logging never interrupts recording.
                    File.AppendAllText(_logPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " - " + message + "\r\n");
                }
            }
            catch
            {
                // Ignore logging errors
            }
        }

        public VideoAudioRecorder()
        {
            // MMDevice enumeration gives capture-capable audio endpoints
            MMDeviceEnumerator enumerator = new MMDeviceEnumerator();
            // Only Active endpoints are listed; reading names here also fills the friendly-name
            // cache.
            var captureDevices = enumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active)
                .Where(d => !string.IsNullOrWhiteSpace(FriendlyNameOf(d))).ToList();

            var loopbackDevices = enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active)
                .Where(d => !string.IsNullOrWhiteSpace(FriendlyNameOf(d))).ToList(); // Loopback devices

            AudioDevices = captureDevices.Concat(loopbackDevices).ToArray();
            // Without a later SetAudioSource call, _selectedMMDevice stays null and loopback mode
            // stays off, so StartRecording uses waveIn index 0 and VolumeControl does nothing.
            _DeviceIndex = 0;

            // Auto-select first capture device
            var firstCapture = AudioDevices.FirstOrDefault(d => d.DataFlow == DataFlow.Capture);
            if (firstCapture != null)
                _selectedAudioSourceName = FriendlyNameOf(firstCapture);
            else if (AudioDevices.Length > 0)
                _selectedAudioSourceName = FriendlyNameOf(AudioDevices[0]);
        }
        private WaveInEvent AudioDevice
        {
            get { return sourceStream; }
        }

        /// <summary>
        /// Sets which audio source to use for recording
        /// </summary>
        public void SetAudioSource(string audioSourceName)
        {
            // Resolution order: an exact name match with or without the prefix, then a substring
            // match in either direction. Both take the first hit in AudioDevices order, so capture
            // endpoints win over render endpoints with the same name. Render endpoints select
            // loopback and leave _DeviceIndex unchanged; anything else maps the name to a waveIn
            // index. Errors are logged and the previous index is kept.
            try
            {
                LogDebug("SetAudioSource called with: '" + audioSourceName + "'");

                if (string.IsNullOrEmpty(audioSourceName))
                {
                    LogDebug("SetAudioSource: audioSourceName is null or empty, using default device");
                    // An empty name changes nothing, so the previous selection, loopback flag and
                    // index all stay as they were.
                    return;
                }

                // Store the friendly name for StartRecording to use
                _selectedAudioSourceName = audioSourceName;

                // Extract clean device name from loopback prefix
                string cleanName = audioSourceName;
                if (cleanName.StartsWith(LoopbackPrefix, StringComparison.InvariantCultureIgnoreCase))
                    cleanName = cleanName.Substring(LoopbackPrefix.Length);

                // Search ALL MMDevices by name (capture + loopback)
                MMDevice foundMMDevice = AudioDevices.FirstOrDefault(d =>
                    string.Equals(FriendlyNameOf(d), cleanName, StringComparison.InvariantCultureIgnoreCase) ||
                    string.Equals(FriendlyNameOf(d), audioSourceName, StringComparison.InvariantCultureIgnoreCase));

                // Partial match if not found
                if (foundMMDevice == null)
                {
                    string lowerClean = cleanName.ToLowerInvariant();
                    // Either direction of containment counts, so a short input like "mic" matches
                    // the first device whose name contains it.
                    foundMMDevice = AudioDevices.FirstOrDefault(d =>
                    {
                        var n = FriendlyNameOf(d).ToLowerInvariant();
                        return n.Contains(lowerClean) || lowerClean.Contains(n);
                    });
                    if (foundMMDevice != null)
                        LogDebug("SetAudioSource: Partial MMDevice match: '" + cleanName + "' -> '" + FriendlyNameOf(foundMMDevice) + "'");
                }

                // LOOPBACK device
                if (foundMMDevice != null && foundMMDevice.DataFlow == DataFlow.Render)
                {
                    _selectedMMDevice = foundMMDevice;
                    _isLoopbackMode = true;
                    LogDebug("SetAudioSource: Loopback device selected: '" + cleanName + "'");
                    return;
                }

                // CAPTURE device
                _isLoopbackMode = false;
                // May be null here when no device matched, which later makes VolumeControl skip
                // volume handling.
                _selectedMMDevice = foundMMDevice;
                
                // Get the correct NAudio index for this device name
                int naudioIndex = GetNAudioIndexForDevice(audioSourceName);
                
                // The default 0 returned by GetNAudioIndexForDevice passes this check whenever at
                // least one waveIn device exists.
                if (naudioIndex >= 0 && naudioIndex < WaveIn.DeviceCount)
                {
                    int oldDeviceIndex = _DeviceIndex;
                    _DeviceIndex = naudioIndex;
                    LogDebug(string.Format("SetAudioSource: Successfully set device '{0}' -> NAudio[{1}] (was {2})", 
                        audioSourceName, naudioIndex, oldDeviceIndex));
                    
                    // Log device capabilities for verification
                    try
                    {
                        var capabilities = WaveIn.GetCapabilities(naudioIndex);
                        LogDebug(string.Format("SetAudioSource: Will use NAudio device '{0}' with {1} channels", 
                            capabilities.ProductName, capabilities.Channels));
                    }
                    catch (Exception capEx)
                    {
                        LogDebug(string.Format("SetAudioSource: Warning - could not get capabilities for NAudio[{0}]: {1}", 
                            naudioIndex, capEx.Message));
                    }
                }
                else
                {
                    LogDebug(string.Format("SetAudioSource: Invalid NAudio index {0} for device '{1}', keeping current index {2}", 
                        naudioIndex, audioSourceName, _DeviceIndex));
                }
            }
            catch (Exception ex)
            {
                LogDebug("SetAudioSource ERROR: " + ex.Message);
                // For errors, keep the current device index (don't reset to 0)
                LogDebug(string.Format("SetAudioSource: Keeping current device index {0}", _DeviceIndex));
            }
        }

        /// <summary>
        /// Gets the correct NAudio device index for a given device name
        /// </summary>
        private int GetNAudioIndexForDevice(string deviceName)
        {
            try
            {
                // Tries an exact case-insensitive key, then a substring match in either direction
                // over the entries in dictionary enumeration order, then 0. The result is never
                // negative, because errors also yield 0.
                InitializeDeviceMapping();

                // Look up the mapping
                if (_deviceMapping != null && _deviceMapping.TryGetValue(deviceName, out int naudioIndex))
                {
                    LogDebug(string.Format("GetNAudioIndexForDevice: Found mapping '{0}' -> NAudio[{1}]", deviceName, naudioIndex));
                    return naudioIndex;
                }

                // If no direct mapping, try to find a close match
                LogDebug("GetNAudioIndexForDevice: No mapping found for '" + deviceName + "', trying fallback");
                
                // Try partial matching against mapped keys
                string lowerDeviceName = deviceName.ToLowerInvariant();
                foreach (var mapping in _deviceMapping)
                {
                    string mappedName = mapping.Key.ToLowerInvariant();
                    // For example, "Realtek Mic" hits the key "Microphone (Realtek Mic)" because
                    // the lowercased key contains it.
                    if (mappedName.Contains(lowerDeviceName) || lowerDeviceName.Contains(mappedName))
                    {
                        LogDebug(string.Format("GetNAudioIndexForDevice: Fallback match '{0}' -> '{1}' -> NAudio[{2}]", 
                            deviceName, mapping.Key, mapping.Value));
                        return mapping.Value;
                    }
                }

                // Final fallback
                LogDebug("GetNAudioIndexForDevice: No match found for '" + deviceName + "', returning default 0");
                return 0;
            }
            catch (Exception ex)
            {
                LogDebug("GetNAudioIndexForDevice ERROR: " + ex.Message);
                return 0;
            }
        }

        #region RecorderEvent
        public string StartRecording(string strExportFileName)
        {
            // Reading DeviceIndex here already clamps an out-of-range stored index to 0 and writes
            // a log line.
            EllaFen.MitarenLogger.LogEvent(string.Format("[VideoAudioRecorder] StartRecording: file={0}, deviceIndex={1}, loopback={2}",
                strExportFileName, DeviceIndex, _isLoopbackMode));
            strExportMp3FileName = strExportFileName;
            
            // LOOPBACK DEVICE: bypass WaveIn (loopback endpoints are MMDevices, not WaveIn indices)
            if (_isLoopbackMode && _selectedMMDevice != null)
            {
                return StartLoopbackRecording();
            }
            
            // Normal capture device path (WaveIn)
            sampleAggregator = new SampleAggregator();
            // Both handlers are attached before StartRecording, so the first captured buffer
            // already reaches the writer.
            sourceStream = new WaveInEvent();

            InitializeDeviceMapping();

            // Use DeviceIndex with validation
            LogDebug(string.Format("StartRecording using DeviceIndex: {0}, selectedAudioSource='{1}', selectedMMDevice='{2}'",
                DeviceIndex, _selectedAudioSourceName, _selectedMMDevice == null ? "(null)" : FriendlyNameOf(_selectedMMDevice)));

            if (DeviceIndex < 0 || DeviceIndex >= WaveIn.DeviceCount)
            {
                LogDebug(string.Format("StartRecording ERROR: Invalid DeviceIndex {0}, falling back to device 0", DeviceIndex));
                _DeviceIndex = 0;
            }

            sourceStream.DeviceNumber = DeviceIndex;

            var deviceInfo = new WaveInCapabilities();
            try
            {
                deviceInfo = WaveIn.GetCapabilities(DeviceIndex);
                // NAudio's WaveFormat(rate, channels) is 16-bit PCM, which the Int16 peak loop in
                // sourceStream_DataAvailable relies on; the channel count comes from the device.
                sourceStream.WaveFormat = new WaveFormat(44100, deviceInfo.Channels);
                LogDebug(string.Format("StartRecording device: '{0}' with {1} channels", 
                    deviceInfo.ProductName, deviceInfo.Channels));
            }
            catch (Exception ex)
            {
                LogDebug("StartRecording ERROR getting capabilities: " + ex.Message + ", using fallback format");
                // Fallback format
                sourceStream.WaveFormat = new WaveFormat(44100, 1); // Mono fallback
            }
            // One tenth of the sample rate, for example 4410 at 44.1 kHz.
            sampleAggregator.NotificationCount = sourceStream.WaveFormat.SampleRate / 10;

            sourceStream.DataAvailable += new EventHandler<WaveInEventArgs>(sourceStream_DataAvailable);
            sourceStream.RecordingStopped += new EventHandler<StoppedEventArgs>(SourceStream_RecordingStopped);
            sampleAggregator.MaximumCalculated += new EventHandler<MaxSampleEventArgs>(SampleAggregator_MaximumCalculated);

            wavStream = MemoryManager.StreamManager.GetStream("VideoRecorder");
            // The writer is created before capture starts, so the WAV header sits at the start of
            // the stream before any data.
            waveWriter = new WaveFileWriter(wavStream, sourceStream.WaveFormat);
            sourceStream.StartRecording();

            // AFTER sourceStream started
            VolumeControl();

            // Both start paths return this same status string.
            return "Recording";
        }

        /// <summary>
        /// Starts recording from a loopback (render) endpoint using WasapiLoopbackCapture
        /// </summary>
        private string StartLoopbackRecording()
        {
            LogDebug("StartLoopbackRecording: Using device '" + FriendlyNameOf(_selectedMMDevice) + "'");

            // The capture format is the endpoint's shared mix format, which is also passed to the
            // WAV writer.
            capture = new WasapiLoopbackCapture(_selectedMMDevice);
            wavStream = MemoryManager.StreamManager.GetStream("VideoRecorder");
            waveWriter = new WaveFileWriter(wavStream, capture.WaveFormat);

            capture.DataAvailable += (s, e) =>
            {
                // StopRecording clears waveWriter first, so buffers that arrive during shutdown
                // are dropped here.
                if (waveWriter == null)
                {
                    LogDebug("VideoAudioRecorder.DataAvailable: waveWriter is null — audio data dropped");
                    return;
                }

                waveWriter.Write(e.Buffer, 0, e.BytesRecorded);
                // Flushing a WaveFileWriter updates the RIFF and data sizes in the header, so the
                // stream is a readable WAV after every buffer.
                waveWriter.Flush();
                wavStream.Flush();

                if (AudioLevelChanged != null)
                {
                    float peak = 0f;
                    // Reads only the first four bytes of each frame as a float, which is the first
                    // channel. For example, stereo 32-bit gives a frame size of 8, so samples at
                    // 0, 8, 16 and so on are read; i + 3 keeps each read inside the recorded
                    // bytes.
                    int frameSize = capture.WaveFormat.BitsPerSample / 8 * capture.WaveFormat.Channels;
                    for (int i = 0; i + 3 < e.BytesRecorded; i += frameSize)
                    {
                        float sample = Math.Abs(BitConverter.ToSingle(e.Buffer, i));
                        if (sample > peak) peak = sample;
                    }
                    if (peak > 1f) peak = 1f;
                    AudioLevelChanged(peak);
                }
            };

            capture.RecordingStopped += (s, e) =>
            {
                // StopRecording sets waveWriter to null before stopping capture, so on that path
                // this sees null and StopRecording disposes the writer itself.
                waveWriter?.Dispose();
            };

            // Volume control is not applied on this path; _endpointVolume stays as it was.
            capture.StartRecording();
            LogDebug("StartLoopbackRecording: Recording started");
            return "Recording";
        }

        public double MicrophoneLevel
        {
            get { return desiredVolume; }
            set
            {
                desiredVolume = value;   // store user request (0–100)
                
                // Use WASAPI MMDevice endpoint volume — works with all capture devices.
                if (_endpointVolume != null)
                {
                    try
                    {
                        // Values outside 0–100 are passed on unclamped. An exception from the
                        // endpoint is logged, and desiredVolume keeps the requested value anyway.
                        _endpointVolume.MasterVolumeLevelScalar = (float)(value / 100.0);
                        LogDebug(string.Format("MicrophoneLevel set to {0}% via WASAPI", value));
                    }
                    catch (Exception ex)
                    {
                        LogDebug(string.Format("MicrophoneLevel ERROR setting to {0}%: {1}: {2}", value, ex.GetType().Name, ex.Message));
                    }
                }
            }
        }

        /// <summary>
        /// Sets microphone volume via WASAPI MMDevice endpoint volume.
        /// </summary>
        private void VolumeControl()
        {
            // Runs only on the waveIn path, and only when SetAudioSource resolved a capture
            // device.
            if (_selectedMMDevice == null)
            {
                LogDebug("VolumeControl: No MMDevice set for '" + _selectedAudioSourceName + "' — skipping volume control");
                return;
            }

            try
            {
                _endpointVolume = _selectedMMDevice.AudioEndpointVolume;
                var origVolume = _endpointVolume.MasterVolumeLevelScalar * 100.0;
                LogDebug(string.Format("VolumeControl: WASAPI endpoint '{0}', current volume={1:F0}%, setting to {2}%",
                    FriendlyNameOf(_selectedMMDevice), origVolume, desiredVolume));
                // Goes through the property setter, so the stored percentage is applied to the
                // endpoint just acquired.
                MicrophoneLevel = desiredVolume;
            }
            catch (Exception ex)
            {
                LogDebug("VolumeControl ERROR: " + ex.GetType().Name + ": " + ex.Message);
                // Clearing the reference makes later MicrophoneLevel sets only store the value.
                _endpointVolume = null;
            }
        }

        private void SourceStream_RecordingStopped(object sender, StoppedEventArgs e)
        {
            // Fires only when the device stops without StopRecording, since StopRecording
            // unsubscribes this handler before stopping the device.
            waveWriter?.Dispose();
        }

        private void sourceStream_DataAvailable(object sender, WaveInEventArgs e)
        {
            if (waveWriter == null) return;

            waveWriter.Write(e.Buffer, 0, e.BytesRecorded);
            waveWriter.Flush();
            wavStream.Flush();

            // Fire peak level event (0–1, suitable for a progress bar)
            if (AudioLevelChanged != null)
            {
                float peak = 0f;
                // Scans every interleaved 16-bit sample across all channels, unlike the loopback
                // path. For example, a sample of -16384 gives 0.5.
                for (int i = 0; i < e.BytesRecorded; i += 2)
                {
                    float s = Math.Abs(BitConverter.ToInt16(e.Buffer, i) / 32768f);
                    if (s > peak) peak = s;
                }
                AudioLevelChanged(peak);
            }
        }


        private void SampleAggregator_MaximumCalculated(object sender, MaxSampleEventArgs e)
        {
            // Takes the larger magnitude of the two extremes, so a min of -0.8 with a max of 0.5
            // stores 0.8.
            lastPeak = Math.Max(e.MaxSample, Math.Abs(e.MinSample));  // Get the peak sample value
            Console.WriteLine("lastPeak:" + lastPeak.ToString());
        }



        private float lastPeak;


        public event ExportFinishedEventHandler ExportFinished;
        public delegate void ExportFinishedEventHandler(bool bSuccess);

        private void ConvertFile()
        {
            // ExportFinished is raised exactly once per call: false on every early return, true
            // only after the file is verified.
            if (wavStream != null)
            {
                try
                {
                    // Ensure directory exists
                    string directory = Path.GetDirectoryName(strExportMp3FileName);
                    // A bare file name has an empty directory part, so no directory is created and
                    // the file goes to the working directory.
                    if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                        OnRecorderEvent?.Invoke("Created directory: " + directory);
                    }

                    OnRecorderEvent?.Invoke("Converting audio to: " + strExportMp3FileName);
                    
                    // ConvertWavToMp3 throws rather than returning empty for an empty stream, so
                    // that case arrives in the general catch below with its message.
                    byte[] bytes = ConvertWavToMp3(wavStream);
                    if (bytes == null || bytes.Length == 0)
                    {
                        OnRecorderEvent?.Invoke("ConvertWavToMp3 returned empty bytes");
                        ExportFinished?.Invoke(false);
                        return;
                    }

                    // File.Create overwrites any existing file at this path.
                    using (BinaryWriter binWriter = new BinaryWriter(File.Create(strExportMp3FileName)))
                    {
                        binWriter.Write(bytes);
                        binWriter.Flush();
                    }
                    
                    // Verify file was created
                    if (File.Exists(strExportMp3FileName))
                    {
                        FileInfo info = new FileInfo(strExportMp3FileName);
                        OnRecorderEvent?.Invoke(string.Format("Audio file created successfully: {0} bytes", info.Length));
                    }
                    else
                    {
                        OnRecorderEvent?.Invoke("Audio file was not created");
                        ExportFinished?.Invoke(false);
                        return;
                    }
                }
                catch (ObjectDisposedException ex)
                {
                    OnRecorderEvent?.Invoke("wavStream disposed during conversion: " + ex.Message);
                    ExportFinished?.Invoke(false);
                    return;
                }
                catch (Exception ex)
                {
                    OnRecorderEvent?.Invoke("Error during file conversion: " + ex.Message + " | Path: " + strExportMp3FileName);
                    ExportFinished?.Invoke(false);
                    return;
                }
            }
            else
            {
                OnRecorderEvent?.Invoke("wavStream is null - no audio data to convert");
                ExportFinished?.Invoke(false);
                return;
            }
            
            ExportFinished?.Invoke(true);
        }
        #endregion

        #region RecorderStop

        public void StopRecording()
        {
            EllaFen.MitarenLogger.LogEvent("[VideoAudioRecorder] StopRecording: file=" + strExportMp3FileName);
            if (_disposed) return;
            _disposed = true;

            // The local keeps the writer for flushing and conversion while the null field makes
            // late DataAvailable calls drop their data.
            var writer = waveWriter;
            waveWriter = null;

            if (sourceStream != null)
            {
                try
                {
                    // A new delegate over the same method and target compares equal, so this
                    // detaches the handler attached in StartRecording.
                    sourceStream.DataAvailable -= new EventHandler<WaveInEventArgs>(sourceStream_DataAvailable);
                    sourceStream.RecordingStopped -= SourceStream_RecordingStopped;
                    sourceStream.StopRecording();
                    sourceStream.Dispose();
                }
                catch (ObjectDisposedException)
                {
                    // Already disposed - ignore
                }
                sourceStream = null;
            }

            if (capture != null)
            {
                try
                {
                    // The loopback lambdas stay attached, but with waveWriter already null they
                    // neither write nor dispose.
                    capture.StopRecording();
                    capture.Dispose();
                }
                catch (ObjectDisposedException)
                {
                    // Already disposed - ignore
                }
                capture = null;
            }

            if (waveOut != null)
            {
                try
                {
                    waveOut.Stop();
                    waveOut.Dispose();
                }
                catch (ObjectDisposedException)
                {
                    // Already disposed - ignore
                }
                waveOut = null;
            }

            // Ensure writer is closed/flushed
            if (writer != null)
            {
                try
                {
                    // Flushing writes the final header sizes so WaveFileReader sees the full data
                    // length during conversion.
                    writer.Flush();
                }
                catch (ObjectDisposedException)
                {
                    // Writer already disposed - ignore
                }
            }

            // Convert WAV → MP3
            try
            {
                // ConvertFile catches its own exceptions and raises ExportFinished, so this catch
                // is reached only by exceptions thrown outside its try block.
                ConvertFile();
            }
            catch (ObjectDisposedException ex)
            {
                OnRecorderEvent?.Invoke("Error during conversion: " + ex.Message);
            }

            // Dispose writer AFTER ConvertFile completes
            if (writer != null)
            {
                try
                {
                    // WaveFileWriter.Dispose also closes its output stream, so it must wait until
                    // ConvertFile has read wavStream.
                    writer.Dispose();
                }
                catch (ObjectDisposedException)
                {
                    // Already disposed - ignore
                }
            }

            if (wavStream != null)
            {
                try
                {
                    // Disposing an already-closed MemoryStream does not throw, so this step is
                    // harmless after the writer's dispose.
                    wavStream.Dispose();
                }
                catch (ObjectDisposedException)
                {
                    // Already disposed - ignore
                }
                wavStream = null;
            }
        }

        public static byte[] ConvertWavToMp3(MemoryStream memStream)
        {
            // These checks sit outside the try, so their exceptions reach the caller without being
            // wrapped.
            if (memStream == null)
            {
                throw new ArgumentNullException("MemoryStream is null");
            }

            // Additional safety check - ensure the stream is still valid
            if (!memStream.CanSeek)
            {
                // A disposed MemoryStream reports CanSeek as false, which this check uses as a
                // sign of disposal.
                throw new ObjectDisposedException("MemoryStream is disposed or cannot seek");
            }

            if (memStream.Length == 0)
            {
                throw new InvalidOperationException("MemoryStream is empty - no audio data to convert");
            }

            try
            {
                using (var mp3Stream = MemoryManager.StreamManager.GetStream())
                {
                    // Reset position to beginning
                    memStream.Seek(0, SeekOrigin.Begin);

                    using (var wavReader = new WaveFileReader(memStream))
                    {
                        if (wavReader.Length == 0)
                        {
                            throw new InvalidOperationException("WaveFileReader shows zero length");
                        }

                        // 128 is the bit rate in kbps, and the input format is taken from the
                        // parsed WAV header.
                        using (var mp3Writer = new LameMP3FileWriter(mp3Stream, wavReader.WaveFormat, 128))
                        {
                            wavReader.CopyTo(mp3Writer);
                            mp3Writer.Flush();

                            var result = mp3Stream.ToArray();
                            if (result.Length == 0)
                            {
                                throw new InvalidOperationException("MP3 conversion resulted in zero bytes");
                            }
                            // The result is copied out before the using blocks dispose the writer
                            // and the pooled stream.
                            return result;
                        }
                    }
                }
            }
            catch (ObjectDisposedException ex)
            {
                throw new ObjectDisposedException("MemoryStream was disposed during conversion: " + ex.Message);
            }
            catch (Exception ex)
            {
                // Errors thrown inside the try are wrapped too; for example, an empty data chunk
                // surfaces as "Error converting WAV to MP3: WaveFileReader shows zero length".
                throw new InvalidOperationException("Error converting WAV to MP3: " + ex.Message, ex);
            }
        }


        #endregion
    }
}
