using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CastLib
{
    /// <summary>
    /// The devices of one kind found on the network or added by hand, kept in a file under StorageFilePath.
    /// </summary>
    public interface ICastDeviceCollection
    {
        string DeviceTypeName { get; }
        IReadOnlyList<ICastDevice> Devices { get; }
        string StorageFilePath { get; set; }

        event Action<IReadOnlyList<ICastDevice>> DevicesChanged;
        event Action<string> LogEntry;

        Task SearchForDevices();
    }
}
