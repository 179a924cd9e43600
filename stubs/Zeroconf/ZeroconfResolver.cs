// Stand-in for the Zeroconf library (not served by any registry): the mDNS browse that GoogleCastLib calls,
// handed on to the served Makaretu.Dns.Multicast, which sends the real multicast queries.
using Makaretu.Dns;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Zeroconf
{
    public class ZeroconfHost
    {
        public string DisplayName { get; set; }
        public string IPAddress { get; set; }
        public IReadOnlyDictionary<string, ZeroconfService> Services { get; set; }
    }

    public class ZeroconfService
    {
        public int Port { get; set; }
        public IReadOnlyList<IReadOnlyDictionary<string, string>> Properties { get; set; }
    }

    public static class ZeroconfResolver
    {
        /// <summary>
        /// Asks the network for instances of protocol (e.g. "_googlecast._tcp.local."), listens for scanTime
        /// (2 s when default), and returns one host per address with the instances it answered for.
        /// A failure to send is tried again up to retries times, retryDelayMilliseconds apart.
        /// </summary>
        public static async Task<IReadOnlyList<ZeroconfHost>> ResolveAsync(string protocol, TimeSpan scanTime = default(TimeSpan),
            int retries = 2, int retryDelayMilliseconds = 2000)
        {
            if (scanTime == default(TimeSpan)) scanTime = TimeSpan.FromSeconds(2);
            var service = new DomainName(protocol.TrimEnd('.'));
            var records = new List<ResourceRecord>();
            var senders = new Dictionary<DomainName, System.Net.IPAddress>();

            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    using (var mdns = new MulticastService())
                    {
                        mdns.AnswerReceived += (s, e) =>
                        {
                            lock (records)
                            {
                                foreach (var r in e.Message.Answers.Concat(e.Message.AdditionalRecords))
                                {
                                    records.Add(r);
                                    if (r is SRVRecord) senders[r.Name] = e.RemoteEndPoint.Address;
                                }
                            }
                        };
                        mdns.Start();
                        mdns.SendQuery(service, DnsClass.IN, DnsType.PTR);
                        await Task.Delay(scanTime);
                        mdns.Stop();
                    }
                    break;
                }
                catch (Exception) when (attempt < retries)
                {
                    await Task.Delay(retryDelayMilliseconds);
                }
            }

            lock (records)
            {
                var hosts = new Dictionary<string, (string name, Dictionary<string, ZeroconfService> services)>();
                var instances = records.OfType<PTRRecord>().Where(p => p.Name == service).Select(p => p.DomainName).Distinct();
                foreach (var instance in instances)
                {
                    var srv = records.OfType<SRVRecord>().FirstOrDefault(r => r.Name == instance);
                    if (srv == null) continue;
                    // The address record of the SRV target, else the address the answer came from.
                    var address = records.OfType<AddressRecord>()
                        .Where(a => a.Name == srv.Target && a.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        .Select(a => a.Address).FirstOrDefault() ?? senders[instance];
                    var properties = records.OfType<TXTRecord>().Where(t => t.Name == instance)
                        .Select(t => (IReadOnlyDictionary<string, string>)t.Strings
                            .Select(x => x.Split(new[] { '=' }, 2))
                            .GroupBy(kv => kv[0]).ToDictionary(g => g.Key, g => g.First().Length > 1 ? g.First()[1] : ""))
                        .ToList();

                    var ip = address.ToString();
                    if (!hosts.TryGetValue(ip, out var host))
                        hosts[ip] = host = (instance.Labels[0], new Dictionary<string, ZeroconfService>());
                    host.services[instance.ToString()] = new ZeroconfService { Port = srv.Port, Properties = properties };
                }
                return hosts.Select(h => new ZeroconfHost { DisplayName = h.Value.name, IPAddress = h.Key, Services = h.Value.services })
                    .ToList();
            }
        }
    }
}
