using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SOLNOTEC.Networking
{
    /// <summary>
    /// One discovery search over UDP: the request sent once, then every answer that comes within the
    /// seconds, each with its sender and its header lines.
    /// </summary>
    internal static class SOLNOTECDiscovery
    {
        internal static List<KeyValuePair<IPAddress, Dictionary<string, string>>> Ask(IPEndPoint to, string request, int seconds, IPAddress local)
        {
            var answers = new List<KeyValuePair<IPAddress, Dictionary<string, string>>>();
            using (UdpClient udp = new UdpClient(new IPEndPoint(local ?? IPAddress.Any, 0)))
            {
                byte[] data = Encoding.UTF8.GetBytes(request);
                udp.Send(data, data.Length, to);
                DateTime end = DateTime.UtcNow.AddSeconds(seconds);
                int wait;
                while ((wait = (int)(end - DateTime.UtcNow).TotalMilliseconds) > 0 && udp.Client.Poll(wait * 1000, SelectMode.SelectRead))
                {
                    IPEndPoint from = null;
                    byte[] reply = udp.Receive(ref from);
                    answers.Add(new KeyValuePair<IPAddress, Dictionary<string, string>>(from.Address, headers(Encoding.UTF8.GetString(reply))));
                }
            }
            return answers;
        }

        /// <summary>The header lines by name, any case, their values unquoted; the first line under "".</summary>
        private static Dictionary<string, string> headers(string message)
        {
            var found = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string[] lines = message.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            found[string.Empty] = lines[0].Trim();
            for (int i = 1; i < lines.Length; i++)
            {
                int colon = lines[i].IndexOf(':');
                if (colon > 0) { found[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim().Trim('"'); }
            }
            return found;
        }

        internal static string Get(this Dictionary<string, string> headers, string name) => headers.TryGetValue(name, out string value) ? value : string.Empty;
    }
}
