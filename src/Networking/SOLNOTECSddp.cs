using System;
using System.Collections.Generic;
using System.Net;

namespace SOLNOTEC.Networking
{
    /// <summary>
    /// SDDP search: a SEARCH for a device type, and the devices that answer it.
    /// </summary>
    public class SOLNOTECSddp : IDisposable
    {
        /// <summary>Where searches go: SDDP's multicast group and port unless set.</summary>
        public static IPEndPoint Endpoint = new IPEndPoint(IPAddress.Parse("239.255.255.250"), 1902);

        public Action<string> onConsole;
        public Action<string, Exception> onException;

        public List<SOLNOTECSddpDevice> Search(string type, int seconds)
        {
            onConsole?.Invoke($"SDDP search {type} at {Endpoint} for {seconds}s");
            var devices = new List<SOLNOTECSddpDevice>();
            try
            {
                string request = $"SEARCH * SDDP/1.0\r\nHost: \"{Dns.GetHostName()}\"\r\nType: \"{type}\"\r\n\r\n";
                foreach (var answer in SOLNOTECDiscovery.Ask(Endpoint, request, seconds, null))
                {
                    if (!answer.Value.Get(string.Empty).StartsWith("SDDP/1.0 200", StringComparison.OrdinalIgnoreCase)) { continue; }
                    // From is "address:port"; without it the sender's address stands.
                    string from = answer.Value.Get("From");
                    int colon = from.LastIndexOf(':');
                    devices.Add(new SOLNOTECSddpDevice
                    {
                        Address = from == string.Empty ? answer.Key.ToString() : colon > 0 ? from.Substring(0, colon) : from,
                        Model = answer.Value.Get("Model"),
                        Type = answer.Value.Get("Type"),
                    });
                }
            }
            catch (Exception e) { onException?.Invoke(nameof(Search), e); }
            return devices;
        }

        void IDisposable.Dispose()
        {
            // Each search opens and closes its own socket; nothing is held between searches.
        }
    }

    /// <summary>One answer to an SDDP search.</summary>
    public class SOLNOTECSddpDevice
    {
        public string Address { get; set; }
        public string Model { get; set; }
        public string Type { get; set; }
    }
}
