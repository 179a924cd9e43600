/*
 * Wraps a Roku device so it can be used through the shared ICastDevice interface. Every property
 * and command forwards straight to the wrapped object, and the adapter keeps no state of its own.
 * DeviceAddress reports the device's root location.
 */
using CastLib;
using RokuRemoteLib;
using System;
using System.Threading.Tasks;

namespace Calrorio
{
    /// <summary>
    /// Adapts a RokuRemoteLib.RokuDevice to the uniform ICastDevice interface,
    /// while exposing the underlying Inner device for Roku-specific operations.
    /// </summary>
    public class RokuCastDeviceAdapter : ICastDevice
    {
        public RokuDevice Inner { get; }

        public string FriendlyName => Inner.FriendlyName;
        public string DeviceAddress => Inner.RootLocation;
        public string DeviceType => "Roku";
        /// <summary>
        /// The setter writes through to the Roku device, so several adapters over one device all
        /// see the same value.
        /// </summary>
        public DateTime LastSeen { get => Inner.LastSeen; set => Inner.LastSeen = value; }
        public string PlayerStatus => Inner.PlayerStatus;
        public string CurrentApp => Inner.CurrentApp;

        public RokuCastDeviceAdapter(RokuDevice rokuDevice) => Inner = rokuDevice;

        public Task<bool> CastUrl(string url) => Inner.CastUrl(url);
        public Task<bool> CastYoutube(string youtubeId) => Inner.CastYoutube(youtubeId);
        public Task<bool> CastPackage(string packageId, string ownerId) => Inner.CastPackage(packageId, ownerId);
        public Task<bool> CastChannel(string channelName) => Inner.CastChannel(channelName);
        public Task<bool> CastHome() => Inner.CastHome();
        public Task<bool> KeyPress(string key) => Inner.KeyPress(key);

        public Task<string> UpdatePlayerStatus() => Inner.UpdatePlayerStatus();
    }
}
