// Stand-in for a PoE network switch (a device, not rebuilt): a Telnet command line on a loopback
// address, ports held in memory with their PoE power and description, and answers to SSDP and SDDP
// searches. Its prompts and listings are the ones src/'s SOLNOTEC_String and SOLNOTEC_Regex expect;
// every answer is computed from its state and the command received.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace AraknisSwitch;

public class SwitchOptions
{
    public string Address = "127.0.0.2";
    public int Port = 23;
    public string User = "araknis";
    public string Password = "araknis";
    public int Ports = 8;
    public string Model = "Switch";
    public string[] Names = [];
    /// <summary>Lines a page when above 0; such a switch knows no "terminal length".</summary>
    public int PageLines;
    /// <summary>How many ports may have PoE on at once.</summary>
    public int Budget = int.MaxValue;
    public int SsdpPort;
    public int SddpPort;
    public string Server = "Linux UPnP/1.0 Switch/1.0";
    public string Type = "switch";
    public string SddpModel = "Switch";
    public string Location;

    public static SwitchOptions Parse(string[] args)
    {
        var o = new SwitchOptions();
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            string v = args[i + 1];
            switch (args[i])
            {
                case "--address": o.Address = v; break;
                case "--port": o.Port = int.Parse(v); break;
                case "--user": o.User = v; break;
                case "--password": o.Password = v; break;
                case "--ports": o.Ports = int.Parse(v); break;
                case "--model": o.Model = v; break;
                case "--names": o.Names = v.Split(','); break;
                case "--page": o.PageLines = int.Parse(v); break;
                case "--budget": o.Budget = int.Parse(v); break;
                case "--ssdp-port": o.SsdpPort = int.Parse(v); break;
                case "--sddp-port": o.SddpPort = int.Parse(v); break;
                case "--server": o.Server = v; break;
                case "--type": o.Type = v; break;
                case "--sddp-model": o.SddpModel = v; break;
                case "--location": o.Location = v; break;
                default: throw new ArgumentException($"unknown option {args[i]}");
            }
        }
        return o;
    }
}

public class SwitchPort
{
    public bool Power = true;
    public string Name = string.Empty;
}

public class StandInSwitch : IDisposable
{
    public readonly SwitchOptions Options;
    /// <summary>Port n is Ports[n - 1]; lock the array to change it.</summary>
    public readonly SwitchPort[] Ports;
    public Action<string> Log = Console.WriteLine;
    /// <summary>Set by a configuration change: the prompt starts with *.</summary>
    internal bool Unsaved;

    private readonly List<IDisposable> open = [];

    public StandInSwitch(SwitchOptions options)
    {
        Options = options;
        Ports = Enumerable.Range(0, options.Ports).Select(i => new SwitchPort { Name = i < options.Names.Length ? options.Names[i] : string.Empty }).ToArray();
    }

    public void Start()
    {
        IPAddress address = IPAddress.Parse(Options.Address);
        var listener = new TcpListener(address, Options.Port);
        listener.Start();
        open.Add(new Stopper(listener.Stop));
        Run(() => { while (true) { TcpClient client = listener.AcceptTcpClient(); Run(() => new TelnetSession(this, client).Serve()); } });
        if (Options.SsdpPort > 0) { Answer(new IPEndPoint(address, Options.SsdpPort), Ssdp); }
        if (Options.SddpPort > 0) { Answer(new IPEndPoint(address, Options.SddpPort), Sddp); }
        Log($"switch {Options.Model} on {Options.Address}:{Options.Port}, {Ports.Length} ports");
    }

    public void Dispose()
    {
        lock (open) { open.ForEach(x => x.Dispose()); open.Clear(); }
    }

    /// <summary>Keeps an open session so that Dispose ends it.</summary>
    internal void Opened(IDisposable session, bool isOpen) { lock (open) { if (isOpen) { open.Add(session); } else { open.Remove(session); } } }

    internal string Prompt(string mode) => $"{(Unsaved ? "*" : "")}{Options.Model}{mode}";

    private static void Run(Action action) => new Thread(() => { try { action(); } catch (Exception e) when (e is SocketException or IOException or ObjectDisposedException or InvalidOperationException) { } }) { IsBackground = true }.Start();

    /// <summary>Answers each datagram to the address with what answer gives, if anything.</summary>
    private void Answer(IPEndPoint at, Func<string, Dictionary<string, string>, string> answer)
    {
        var udp = new UdpClient(at);
        open.Add(udp);
        Run(() =>
        {
            while (true)
            {
                IPEndPoint from = null;
                string[] lines = Encoding.UTF8.GetString(udp.Receive(ref from)).Split("\r\n");
                var headers = lines.Skip(1).Where(x => x.Contains(':')).ToDictionary(x => x[..x.IndexOf(':')].Trim(), x => x[(x.IndexOf(':') + 1)..].Trim().Trim('"'), StringComparer.OrdinalIgnoreCase);
                string reply = answer(lines[0], headers);
                if (reply == null) { continue; }
                byte[] data = Encoding.UTF8.GetBytes(reply);
                udp.Send(data, data.Length, from);
                Log($"{lines[0]} from {from}: answered");
            }
        });
    }

    private string Ssdp(string request, Dictionary<string, string> headers)
    {
        if (!request.StartsWith("M-SEARCH", StringComparison.OrdinalIgnoreCase)) { return null; }
        string st = headers.GetValueOrDefault("ST", "ssdp:all");
        return $"HTTP/1.1 200 OK\r\nCACHE-CONTROL: max-age=1800\r\nEXT:\r\nLOCATION: {Options.Location ?? $"http://{Options.Address}/description.xml"}\r\nSERVER: {Options.Server}\r\nST: {st}\r\nUSN: uuid:switch-{Options.Address}::{st}\r\n\r\n";
    }

    private string Sddp(string request, Dictionary<string, string> headers)
    {
        string type = headers.GetValueOrDefault("Type", "*");
        if (!request.StartsWith("SEARCH * SDDP", StringComparison.OrdinalIgnoreCase) || !(type == "*" || Options.Type.Contains(type, StringComparison.OrdinalIgnoreCase))) { return null; }
        return $"SDDP/1.0 200 OK\r\nFrom: \"{Options.Address}:{Options.SddpPort}\"\r\nHost: \"{Options.Model}\"\r\nType: \"{Options.Type}\"\r\nManufacturer: \"Araknis\"\r\nModel: \"{Options.SddpModel}\"\r\n\r\n";
    }

    private sealed class Stopper(Action stop) : IDisposable
    {
        public void Dispose() => stop();
    }
}
