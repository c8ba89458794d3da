using System;
using System.Collections.Generic;
using System.Net;

namespace SOLNOTEC.Networking
{
    /// <summary>
    /// SSDP search: an M-SEARCH for a target, and the devices that answer it.
    /// </summary>
    public class SOLNOTECSsdp : IDisposable
    {
        /// <summary>Where searches go: SSDP's multicast group and port unless set.</summary>
        public static IPEndPoint Endpoint = new IPEndPoint(IPAddress.Parse("239.255.255.250"), 1900);

        public Action<string> onConsole;
        public Action<string, Exception> onException;

        /// <param name="target">The search target (ST).</param>
        /// <param name="seconds">How long answers are gathered.</param>
        /// <param name="local">The local address to search from; null for any.</param>
        public List<SOLNOTECSsdpDevice> Search(string target, int seconds, IPAddress local)
        {
            onConsole?.Invoke($"SSDP search {target} at {Endpoint} for {seconds}s");
            var devices = new List<SOLNOTECSsdpDevice>();
            try
            {
                string request = $"M-SEARCH * HTTP/1.1\r\nHOST: {Endpoint}\r\nMAN: \"ssdp:discover\"\r\nMX: {seconds}\r\nST: {target}\r\n\r\n";
                foreach (var answer in SOLNOTECDiscovery.Ask(Endpoint, request, seconds, local))
                {
                    if (!answer.Value.Get(string.Empty).StartsWith("HTTP/1.1 200", StringComparison.OrdinalIgnoreCase)) { continue; }
                    devices.Add(new SOLNOTECSsdpDevice
                    {
                        Address = answer.Key.ToString(),
                        Location = answer.Value.Get("LOCATION"),
                        Server = answer.Value.Get("SERVER"),
                    });
                }
            }
            catch (Exception e) { onException?.Invoke(nameof(Search), e); }
            return devices;
        }

        public void Dispose()
        {
            // Each search opens and closes its own socket; nothing is held between searches.
        }
    }

    /// <summary>One answer to an SSDP search.</summary>
    public class SOLNOTECSsdpDevice
    {
        /// <summary>The address that answered.</summary>
        public string Address { get; set; }
        public string Location { get; set; }
        public string Server { get; set; }
    }
}
