using System;
using System.Threading.Tasks;

namespace CastLib
{
    /// <summary>
    /// One device that can be cast to, whatever its kind (Google TV, Roku, ...).
    /// </summary>
    public interface ICastDevice
    {
        string FriendlyName { get; }
        string DeviceAddress { get; }
        string DeviceType { get; }
        DateTime LastSeen { get; set; }
        string PlayerStatus { get; }
        string CurrentApp { get; }

        Task<bool> CastUrl(string url);
        Task<bool> CastYoutube(string youtubeId);
        Task<bool> CastPackage(string packageId, string ownerId);
        Task<bool> CastChannel(string channelName);
        Task<bool> CastHome();
        Task<bool> KeyPress(string key);
        Task<string> UpdatePlayerStatus();
    }
}
