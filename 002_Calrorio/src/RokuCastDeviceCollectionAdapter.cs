/*
 * Presents a Roku device collection as an ICastDeviceCollection. Searches and the storage path
 * pass straight through to the wrapped collection. Its events are raised again with each
 * RokuDevice wrapped in a new RokuCastDeviceAdapter.
 */
using CastLib;
using RokuRemoteLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Calrorio
{
    /// <summary>
    /// Adapts an existing RokuRemoteLib.RokuDevices instance to implement ICastDeviceCollection,
    /// allowing it to be treated uniformly alongside other CastLib device collections.
    /// </summary>
    public class RokuCastDeviceCollectionAdapter : ICastDeviceCollection
    {
        private readonly RokuDevices _inner;

        public string DeviceTypeName => "Roku";

        public string StorageFilePath
        {
            get => _inner.StorageFilePath;
            set => _inner.StorageFilePath = value;
        }

        /// <summary>
        /// Builds a fresh adapter list on every read, so two reads return different adapter objects
        /// over the same devices.
        /// </summary>
        public IReadOnlyList<ICastDevice> Devices =>
            _inner.Devices
                .Select(d => (ICastDevice)new RokuCastDeviceAdapter(d))
                .ToList()
                .AsReadOnly();

        public event Action<IReadOnlyList<ICastDevice>> DevicesChanged;
        public event Action<string> LogEntry;

        public RokuCastDeviceCollectionAdapter(RokuDevices rokuDevices)
        {
            _inner = rokuDevices;
            // These handlers are attached once, here. When nothing is subscribed to this adapter's
            // events, the inner events are still handled and then dropped by the null-conditional
            // calls.
            _inner.DevicesChanged += devices =>
                DevicesChanged?.Invoke(devices.Select(d => (ICastDevice)new RokuCastDeviceAdapter(d)).ToList().AsReadOnly());
            _inner.LogEntry += entry => LogEntry?.Invoke(entry);
        }

        public Task SearchForDevices() => _inner.SearchForDevices();
    }
}
