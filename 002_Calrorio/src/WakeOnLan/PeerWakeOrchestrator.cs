using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Calrorio.WakeOnLan
{
    /// <summary>A step of a wake attempt, for the call overlay.</summary>
    public class WakeProgress
    {
        public string Phase { get; set; }
        public int ElapsedMs { get; set; }
    }

    /// <summary>How a wake attempt ended.</summary>
    public class WakeResult
    {
        public WakeResultStatus Status { get; set; }
        public TimeSpan Elapsed { get; set; }
        public string Message { get; set; }

        public static WakeResult From(WakeResultStatus status, TimeSpan elapsed, string message = null)
        {
            return new WakeResult { Status = status, Elapsed = elapsed, Message = message };
        }
    }

    /// <summary>
    /// Brings a peer online before a chat message or a call: when the peer is not online, the magic packet
    /// goes to each MAC the peer reported (PeerMacStore), then presence is polled until the peer is
    /// online or the wait ends.
    /// </summary>
    public class PeerWakeOrchestrator
    {
        /// <summary>Presence check for a user ID; without one the peer counts as offline.</summary>
        public Func<string, Task<bool>> IsPeerOnlineAsync { get; set; }

        private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(5);
        private static readonly TimeSpan CallTimeout = TimeSpan.FromSeconds(60);
        private static readonly TimeSpan ChatTimeout = TimeSpan.FromSeconds(120);

        public Task<WakeResult> EnsurePeerOnlineForChatAsync(string peerId)
        {
            return EnsurePeerOnlineAsync(peerId, ChatTimeout, null, CancellationToken.None);
        }

        public Task<WakeResult> EnsurePeerOnlineForCallAsync(string peerId, IProgress<WakeProgress> progress, CancellationToken ct)
        {
            return EnsurePeerOnlineAsync(peerId, CallTimeout, progress, ct);
        }

        private async Task<WakeResult> EnsurePeerOnlineAsync(string peerId, TimeSpan timeout, IProgress<WakeProgress> progress, CancellationToken ct)
        {
            var clock = Stopwatch.StartNew();
            Action<string> report = phase => progress?.Report(new WakeProgress { Phase = phase, ElapsedMs = (int)clock.ElapsedMilliseconds });

            report("Checking presence");
            if (await IsOnlineAsync(peerId))
                return WakeResult.From(WakeResultStatus.AlreadyOnline, clock.Elapsed);

            var macs = PeerMacStore.GetMacs(peerId);
            if (macs.Count == 0)
                return WakeResult.From(WakeResultStatus.NoMacKnown, clock.Elapsed);

            report("Sending wake signal");
            int sent = 0;
            string error = null;
            foreach (var mac in macs)
            {
                try { WakeOnLanService.SendMagicPacket(mac.MacAddress); sent++; }
                catch (Exception ex) { error = ex.Message; }
            }
            if (sent == 0)
                return WakeResult.From(WakeResultStatus.Failed, clock.Elapsed, error);

            while (clock.Elapsed < timeout)
            {
                report("Waiting for the computer to wake");
                await Task.Delay(PollInterval, ct);
                if (await IsOnlineAsync(peerId))
                    return WakeResult.From(WakeResultStatus.Woke, clock.Elapsed);
            }
            return WakeResult.From(WakeResultStatus.TimedOut, clock.Elapsed);
        }

        private async Task<bool> IsOnlineAsync(string peerId)
        {
            return IsPeerOnlineAsync != null && await IsPeerOnlineAsync(peerId);
        }
    }
}
