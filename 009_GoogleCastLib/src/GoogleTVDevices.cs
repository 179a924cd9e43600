/*
 * Keeps the list of known TVs, fills it from two mDNS browses, a saved XML file and manual
 * additions, and reports changes through DevicesChanged. A one-shot timer runs the first search
 * after one second, and a repeating sixty-second timer then takes over. Each search runs the
 * MitarenApp browse, then the Cast browse, merges in saved devices that are not yet listed, writes
 * the list back and raises the event. Devices are keyed by Host alone. Every access to the list
 * takes _lock, because timer callbacks run on thread-pool threads.
 */
using CastLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Xml.Serialization;
using Timer = System.Timers.Timer;

namespace GoogleCastLib
{
    public class GoogleTVDevices : ICastDeviceCollection
    {
        /// <summary>
        /// At most one entry per Host: AddOrUpdateDevice and LoadDevices add a device only when no
        /// entry has the same Host.
        /// </summary>
        private readonly List<GoogleTVDevice> _devices = new List<GoogleTVDevice>();
        private readonly object _lock = new object();
        private readonly Timer _scanTimer;

        public string DeviceTypeName => "Google TV";

        public IReadOnlyList<ICastDevice> Devices
        {
            get
            {
                // Returns a copy taken under the lock, so callers can enumerate it while scans
                // change the list.
                lock (_lock) { return _devices.Cast<ICastDevice>().ToList().AsReadOnly(); }
            }
        }

        /// <summary>
        /// Folder that holds Devices.xml. While it is null or empty, loading and saving are both
        /// skipped.
        /// </summary>
        public string StorageFilePath { get; set; }

        public event Action<IReadOnlyList<ICastDevice>> DevicesChanged;
        public event Action<string> LogEntry;

        public GoogleTVDevices()
        {
            _scanTimer = new Timer(60000);
            // A tick fires every sixty seconds whether or not the previous search has finished.
            _scanTimer.Elapsed += async (s, e) => await SearchForDevices();
            _scanTimer.AutoReset = true;

            // The first search is deferred by one second, so the constructor returns before any
            // mDNS traffic. The repeating timer starts only after that first search completes.
            var startTimer = new Timer(1000) { AutoReset = false };
            startTimer.Elapsed += async (s, e) =>
            {
                startTimer.Dispose();
                await SearchForDevices();
                _scanTimer.Start();
            };
            startTimer.Start();
        }

        public async Task SearchForDevices()
        {
            Log("Searching for Google TV devices...");
            // Mitaren scan runs first so the Cast scan can skip hosts already found through it.
            await SearchMitarenDevices();
            await SearchGoogleCastDevices();
            // Loading comes after both scans, so saved entries fill in only the hosts that the
            // scans did not find.
            LoadDevices();
            // Saving right after loading writes the merged list back, so saved devices persist
            // even when a scan does not see them.
            SaveDevices();
            RaiseDevicesChanged();
        }

        private async Task SearchMitarenDevices()
        {
            try
            {
                // Uses the default scan time, two retries and 2000 ms between retries.
                var hosts = await Zeroconf.ZeroconfResolver.ResolveAsync(
                    "_mitaren._tcp.local.", default(TimeSpan), 2, 2000);

                foreach (var host in hosts)
                {
                    // Every advertised service is passed on, but AddOrUpdateDevice keeps only the
                    // first entry per host, so a second port on the same host is ignored.
                    foreach (var service in host.Services.Values)
                    {
                        var port = service.Port;
                        var name = host.DisplayName;
                        Log("Found Mitaren TV: " + name + " at " + host.IPAddress + ":" + port);
                        AddOrUpdateDevice(name, host.IPAddress, port, DeviceDiscoverySource.MitarenApp);
                    }
                }
            }
            catch (Exception ex)
            {
                Log("Mitaren mDNS search error: " + ex.Message);
            }
        }

        private async Task SearchGoogleCastDevices()
        {
            try
            {
                var hosts = await Zeroconf.ZeroconfResolver.ResolveAsync(
                    "_googlecast._tcp.local.", default(TimeSpan), 2, 2000);

                foreach (var host in hosts)
                {
                    foreach (var service in host.Services.Values)
                    {
                        var name = host.DisplayName;
                        // A non-empty "fn" TXT value replaces the display name; if several records
                        // carry it, the last one wins.
                        if (service.Properties != null)
                        {
                            foreach (var prop in service.Properties)
                            {
                                if (prop.TryGetValue("fn", out var friendlyName) &&
                                    !string.IsNullOrEmpty(friendlyName))
                                    name = friendlyName;
                            }
                        }

                        // Skip if already covered by a Mitaren device
                        var hostIp = host.IPAddress;
                        bool alreadyKnown;
                        lock (_lock)
                        {
                            // Only Mitaren entries are skipped; a known Cast or Manual entry for
                            // this host still reaches AddOrUpdateDevice and gets LastSeen
                            // refreshed.
                            alreadyKnown = _devices.Any(d =>
                                d.Host == hostIp && d.Source == DeviceDiscoverySource.MitarenApp);
                        }
                        if (alreadyKnown)
                        {
                            Log("Skipping " + name + " — already discovered as Mitaren device");
                            continue;
                        }

                        Log("Found Google Cast device: " + name + " at " + hostIp + ":8009");
                        // Cast devices are stored with port 8009 rather than the advertised
                        // service port.
                        AddOrUpdateDevice(name, hostIp, 8009, DeviceDiscoverySource.GoogleCast);
                    }
                }
            }
            catch (Exception ex)
            {
                Log("Google Cast mDNS search error: " + ex.Message);
            }
        }

        /// <summary>
        /// A manual addition is saved and announced at once. If the host is already listed, only
        /// LastSeen is refreshed; name, port and source stay unchanged.
        /// </summary>
        public void AddManualDevice(string friendlyName, string host, int port)
        {
            AddOrUpdateDevice(friendlyName, host, port, DeviceDiscoverySource.Manual);
            SaveDevices();
            RaiseDevicesChanged();
        }

        private void AddOrUpdateDevice(string friendlyName, string host, int port, DeviceDiscoverySource source)
        {
            lock (_lock)
            {
                var existing = _devices.FirstOrDefault(d => d.Host == host);
                if (existing != null)
                {
                    existing.LastSeen = DateTime.Now;
                    // Upgrade: if previously discovered via Google Cast, now also discovered via Mitaren mDNS
                    if (existing.Source == DeviceDiscoverySource.GoogleCast &&
                        source == DeviceDiscoverySource.MitarenApp)
                    {
                        existing.Source = source;
                        Log("Upgraded " + friendlyName + " to Mitaren device");
                    }
                }
                else
                {
                    // The initializer runs after the constructor, replacing the default MitarenApp
                    // source with the discovery source.
                    var device = new GoogleTVDevice(friendlyName, host, port) { Source = source };
                    _devices.Add(device);
                    Log("Added device: " + friendlyName + " (" + source + ")");
                }
            }
        }

        private void LoadDevices()
        {
            if (string.IsNullOrEmpty(StorageFilePath)) return;

            var filePath = Path.Combine(StorageFilePath, "Devices.xml");
            if (!File.Exists(filePath)) return;

            try
            {
                var serializer = new XmlSerializer(typeof(List<SerializableGoogleTVDevice>));
                using (var reader = new StreamReader(filePath))
                {
                    // A file that fails to parse is only logged, and the list stays as the scans
                    // built it.
                    var serList = (List<SerializableGoogleTVDevice>)serializer.Deserialize(reader);
                    if (serList != null)
                    {
                        lock (_lock)
                        {
                            foreach (var s in serList)
                            {
                                // Saved entries never overwrite listed ones. New entries keep
                                // their saved LastSeen rather than the current time.
                                var exists = _devices.FirstOrDefault(d => d.Host == s.Host);
                                if (exists == null)
                                    _devices.Add(new GoogleTVDevice(s));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log("Load error: " + ex.Message);
            }
        }

        private void SaveDevices()
        {
            if (string.IsNullOrEmpty(StorageFilePath)) return;

            try
            {
                // CreateDirectory also creates missing parent folders and does nothing if the
                // folder already exists.
                Directory.CreateDirectory(StorageFilePath);
                var filePath = Path.Combine(StorageFilePath, "Devices.xml");
                var serializer = new XmlSerializer(typeof(List<SerializableGoogleTVDevice>));

                List<SerializableGoogleTVDevice> serList;
                lock (_lock)
                {
                    // Snapshot under the lock. The file is then written outside it, so scans are
                    // not blocked by disk I/O.
                    serList = _devices.Select(d => new SerializableGoogleTVDevice(d)).ToList();
                }

                // StreamWriter overwrites any existing Devices.xml, so after a successful write
                // the file holds exactly the current list.
                using (var writer = new StreamWriter(filePath))
                {
                    serializer.Serialize(writer, serList);
                }
            }
            catch (Exception ex)
            {
                Log("Save error: " + ex.Message);
            }
        }

        private void RaiseDevicesChanged()
        {
            // Passes a fresh snapshot and runs handlers on the calling thread, which is a timer
            // thread during periodic scans.
            DevicesChanged?.Invoke(Devices);
        }

        private void Log(string message)
        {
            LogEntry?.Invoke(message);
        }
    }
}
