using System;
using System.Collections.Generic;
using System.IO;

namespace Calrorio.WakeOnLan
{
    /// <summary>
    /// The MAC addresses peers reported over the hub (PeerMacsReported), kept per user ID in
    /// peermacs.json in the chat folder, so a peer whose PC is asleep can still be woken.
    /// </summary>
    public static class PeerMacStore
    {
        private static readonly object _lock = new object();
        private static Dictionary<string, List<PeerMacEntry>> _macs;

        private static string FilePath => Path.Combine(App.GetChatStoragePath(), "peermacs.json");

        /// <summary>The stored MACs of the user; an empty list when none are known.</summary>
        public static List<PeerMacEntry> GetMacs(string userId)
        {
            if (string.IsNullOrEmpty(userId)) return new List<PeerMacEntry>();
            lock (_lock)
            {
                Load();
                return _macs.TryGetValue(userId, out var list) ? new List<PeerMacEntry>(list) : new List<PeerMacEntry>();
            }
        }

        /// <summary>Replaces the user's MACs with the reported ones; a report without MACs changes nothing.</summary>
        public static void Save(PeerMacsReportedArgs args)
        {
            if (string.IsNullOrEmpty(args?.UserId) || args.Macs == null || args.Macs.Count == 0) return;
            lock (_lock)
            {
                Load();
                _macs[args.UserId] = args.Macs;
                try { File.WriteAllText(FilePath, System.Text.Json.JsonSerializer.Serialize(_macs)); }
                catch (Exception ex) { App.LogException(ex, "PeerMacStore.Save"); }
            }
        }

        private static void Load()
        {
            if (_macs != null) return;
            _macs = new Dictionary<string, List<PeerMacEntry>>();
            try
            {
                if (File.Exists(FilePath))
                    _macs = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, List<PeerMacEntry>>>(File.ReadAllText(FilePath)) ?? _macs;
            }
            catch (Exception ex) { App.LogException(ex, "PeerMacStore.Load"); }
        }
    }
}
