// Stand-in for RokuRemoteLib (not shipped, served by no registry): finds Roku players with an SSDP
// search (ST roku:ecp) and keeps the known ones in Devices.xml under StorageFilePath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace RokuRemoteLib
{
    public class RokuDevices
    {
        static readonly IPEndPoint SsdpEndPoint = new IPEndPoint(IPAddress.Parse("239.255.255.250"), 1900);
        static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };

        readonly object _lock = new object();
        readonly List<RokuDevice> _devices = new List<RokuDevice>();

        /// <summary>The folder that holds Devices.xml.</summary>
        public string StorageFilePath { get; set; }

        /// <summary>A copy of the known devices.</summary>
        public List<RokuDevice> Devices { get { lock (_lock) return _devices.ToList(); } }

        public event Action<List<RokuDevice>> DevicesChanged;
        public event Action<string> LogEntry;

        public RokuDevices()
        {
            // The first search runs a second after creation, once the caller has set StorageFilePath.
            var start = new System.Timers.Timer(1000) { AutoReset = false };
            start.Elapsed += async (s, e) => { start.Dispose(); await SearchForDevices(); };
            start.Start();
        }

        public async Task SearchForDevices()
        {
            Log("Searching for Roku devices...");
            LoadDevices();
            foreach (string location in await SsdpSearch())
            {
                string name = await ReadFriendlyName(location);
                RokuDevice device;
                lock (_lock)
                {
                    device = _devices.FirstOrDefault(d => d.RootLocation == location);
                    if (device == null)
                        _devices.Add(device = new RokuDevice(location, name ?? location));
                    else if (name != null)
                        device.FriendlyName = name;
                    device.LastSeen = DateTime.Now;
                }
                Log("Found Roku: " + device.FriendlyName + " at " + location);
            }
            SaveDevices();
            DevicesChanged?.Invoke(Devices);
        }

        /// <summary>Sends the M-SEARCH and gathers the LOCATION of every answer for three seconds.</summary>
        async Task<List<string>> SsdpSearch()
        {
            var locations = new List<string>();
            try
            {
                using (var udp = new UdpClient(new IPEndPoint(IPAddress.Any, 0)))
                {
                    byte[] search = Encoding.ASCII.GetBytes("M-SEARCH * HTTP/1.1\r\nHost: 239.255.255.250:1900\r\nMan: \"ssdp:discover\"\r\nST: roku:ecp\r\nMX: 2\r\n\r\n");
                    await udp.SendAsync(search, search.Length, SsdpEndPoint);
                    var deadline = DateTime.Now.AddSeconds(3);
                    while (true)
                    {
                        var left = deadline - DateTime.Now;
                        if (left <= TimeSpan.Zero)
                            break;
                        var receive = udp.ReceiveAsync();
                        if (await Task.WhenAny(receive, Task.Delay(left)) != receive)
                            break;
                        string answer = Encoding.ASCII.GetString(receive.Result.Buffer);
                        string location = answer.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None)
                            .Where(l => l.StartsWith("LOCATION:", StringComparison.OrdinalIgnoreCase))
                            .Select(l => l.Substring(9).Trim()).FirstOrDefault();
                        if (!string.IsNullOrEmpty(location) && !locations.Contains(location))
                            locations.Add(location);
                    }
                }
            }
            catch (Exception ex)
            {
                Log("SSDP search error: " + ex.Message);
            }
            return locations;
        }

        /// <summary>The friendlyName of the UPnP device description served at the ECP root.</summary>
        async Task<string> ReadFriendlyName(string location)
        {
            try
            {
                var doc = XDocument.Parse(await Client.GetStringAsync(location));
                return doc.Descendants().FirstOrDefault(e => e.Name.LocalName == "friendlyName")?.Value;
            }
            catch (Exception ex)
            {
                Log("Description of " + location + " failed: " + ex.Message);
                return null;
            }
        }

        string FilePath => string.IsNullOrEmpty(StorageFilePath) ? null : Path.Combine(StorageFilePath, "Devices.xml");

        void LoadDevices()
        {
            if (FilePath == null || !File.Exists(FilePath))
                return;
            try
            {
                foreach (var e in XDocument.Load(FilePath).Root.Elements("device"))
                {
                    string location = (string)e.Attribute("location");
                    lock (_lock)
                    {
                        if (_devices.Any(d => d.RootLocation == location))
                            continue;
                        _devices.Add(new RokuDevice(location, (string)e.Attribute("name")) { LastSeen = (DateTime)e.Attribute("lastSeen") });
                    }
                }
            }
            catch (Exception ex)
            {
                Log("Load error: " + ex.Message);
            }
        }

        void SaveDevices()
        {
            if (FilePath == null)
                return;
            try
            {
                Directory.CreateDirectory(StorageFilePath);
                new XDocument(new XElement("devices", Devices.Select(d => new XElement("device",
                    new XAttribute("location", d.RootLocation), new XAttribute("name", d.FriendlyName ?? ""),
                    new XAttribute("lastSeen", d.LastSeen))))).Save(FilePath);
            }
            catch (Exception ex)
            {
                Log("Save error: " + ex.Message);
            }
        }

        void Log(string entry) => LogEntry?.Invoke(entry);
    }
}
