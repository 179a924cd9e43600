// Stand-in for the WinRT Windows.Devices.Enumeration types (no WinRT projection for net48 is served):
// device lookup. Devices are not rebuilt: this stand-in finds no capture device.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Windows.Devices.Enumeration
{
    public enum DeviceClass
    {
        AudioCapture
    }

    public class DeviceInformation
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public static Task<DeviceInformationCollection> FindAllAsync(DeviceClass deviceClass)
        {
            return Task.FromResult(new DeviceInformationCollection(new List<DeviceInformation>()));
        }
    }

    public class DeviceInformationCollection : IReadOnlyList<DeviceInformation>
    {
        private readonly List<DeviceInformation> _items;

        internal DeviceInformationCollection(List<DeviceInformation> items) { _items = items; }

        public DeviceInformation this[int index] => _items[index];

        public int Count => _items.Count;

        public IEnumerator<DeviceInformation> GetEnumerator() => _items.GetEnumerator();

        global::System.Collections.IEnumerator global::System.Collections.IEnumerable.GetEnumerator() => _items.GetEnumerator();
    }
}
