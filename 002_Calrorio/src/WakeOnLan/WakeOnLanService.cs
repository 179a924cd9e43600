using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Calrorio.WakeOnLan
{
    /// <summary>One network adapter of this PC that can be woken.</summary>
    public class LocalMac
    {
        public string MacAddress { get; set; }
        public NicType NicType { get; set; }
        public string LastIpV4 { get; set; }
    }

    /// <summary>
    /// Wake-on-LAN: this PC's adapters (reported to the hub) and the magic packet that wakes a peer's PC.
    /// </summary>
    public static class WakeOnLanService
    {
        /// <summary>The Ethernet and Wi-Fi adapters that are up, with their MAC as AA:BB:CC:DD:EE:FF.</summary>
        public static List<LocalMac> GetLocalMacs()
        {
            var macs = new List<LocalMac>();
            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus != OperationalStatus.Up) continue;
                NicType type = nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ? NicType.WiFi
                    : nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet ? NicType.Ethernet
                    : NicType.Unknown;
                if (type == NicType.Unknown) continue;
                byte[] bytes = nic.GetPhysicalAddress().GetAddressBytes();
                if (bytes.Length != 6) continue;
                var ip = nic.GetIPProperties().UnicastAddresses
                    .FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
                macs.Add(new LocalMac
                {
                    MacAddress = string.Join(":", bytes.Select(b => b.ToString("X2"))),
                    NicType = type,
                    LastIpV4 = ip?.Address.ToString()
                });
            }
            return macs;
        }

        /// <summary>The magic packet: six 0xFF bytes, then the MAC sixteen times.</summary>
        public static byte[] BuildMagicPacket(string macAddress)
        {
            string hex = new string((macAddress ?? "").Where(Uri.IsHexDigit).ToArray());
            if (hex.Length != 12)
                throw new FormatException("Not a MAC address: " + macAddress);
            byte[] mac = Enumerable.Range(0, 6).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
            var packet = new byte[102];
            for (int i = 0; i < 6; i++) packet[i] = 0xFF;
            for (int i = 0; i < 16; i++) Array.Copy(mac, 0, packet, 6 + i * 6, 6);
            return packet;
        }

        /// <summary>Broadcasts the magic packet for the MAC on UDP port 9.</summary>
        public static void SendMagicPacket(string macAddress)
        {
            byte[] packet = BuildMagicPacket(macAddress);
            using (var client = new UdpClient())
            {
                client.EnableBroadcast = true;
                client.Send(packet, packet.Length, new IPEndPoint(IPAddress.Broadcast, 9));
            }
        }
    }
}
