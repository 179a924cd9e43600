/*
 * Defines how a device was discovered, plus a flat XML-serializable record of a device's name,
 * address, last-seen time and Cast-only flag, which GoogleTVDevices writes to and reads from
 * Devices.xml.
 */
using System;

namespace GoogleCastLib
{
    public enum DeviceDiscoverySource { MitarenApp, GoogleCast, Manual }

    [Serializable]
    public class SerializableGoogleTVDevice
    {
        public string FriendlyName { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
        public DateTime LastSeen { get; set; }
        public bool IsGoogleCastOnly { get; set; }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to rebuild entries when loading.
        /// </summary>
        public SerializableGoogleTVDevice() { }

        /// <summary>
        /// Leaves IsGoogleCastOnly false, so a device built from this constructor loads as
        /// MitarenApp.
        /// </summary>
        public SerializableGoogleTVDevice(string friendlyName, string host, int port, DateTime lastSeen)
        {
            FriendlyName = friendlyName;
            Host = host;
            Port = port;
            LastSeen = lastSeen;
        }

        public SerializableGoogleTVDevice(GoogleTVDevice device)
        {
            FriendlyName = device.FriendlyName;
            Host = device.Host;
            Port = device.Port;
            LastSeen = device.LastSeen;
            // Manual and MitarenApp both store false here, so the two cannot be told apart after a
            // reload.
            IsGoogleCastOnly = device.Source == DeviceDiscoverySource.GoogleCast;
        }
    }
}
