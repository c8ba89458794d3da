// Part of the stand-in PoE switch (a device, not rebuilt): one Telnet login and command line.
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace AraknisSwitch;

/// <summary>
/// Serves one Telnet client until it closes: it offers echo and suppressed go-ahead, drops Telnet
/// commands and subnegotiations from the input, and hands each line that ends in a newline to
/// Handle. Handle runs a login that closes the connection after three refusals, then passes lines
/// to Command, whose mode moves from exec through privileged and config to one port's interface
/// mode. Port changes and listings lock the device's shared Ports array, and changes set Unsaved.
/// Answers are queued as lines and sent a page at a time, and any next input line asks for the next
/// page.
/// </summary>
internal class TelnetSession(StandInSwitch device, TcpClient client) : IDisposable
{
    private const byte IAC = 255, WILL = 251, DONT = 254, SB = 250, SE = 240, ECHO = 1, SUPPRESSGOAHEAD = 3;

    private enum Mode { User, Password, Exec, Privileged, Config, Interface }

    private readonly NetworkStream stream = client.GetStream();
    private Mode mode = Mode.User;
    private string user;
    private int failures;
    private int port;
    private int pageLines = device.Options.PageLines;
    private Queue<string> more;
    private bool closed;

    public void Dispose() => client.Dispose();

    public void Serve()
    {
        device.Opened(this, true);
        try
        {
            stream.Write([IAC, WILL, ECHO, IAC, WILL, SUPPRESSGOAHEAD]);
            Write("\r\nUser Name:");
            var line = new List<byte>();
            byte[] chunk = new byte[1024];
            int skip = 0;             // bytes of a Telnet command still to drop
            bool inSubnegotiation = false;
            int count;
            while (!closed && (count = stream.Read(chunk)) > 0)
            {
                for (int i = 0; i < count && !closed; i++)
                {
                    byte b = chunk[i];
                    if (skip > 0) { skip--; if (b == SB) { inSubnegotiation = true; } if (b == SE) { inSubnegotiation = false; } if (b >= WILL && b <= DONT) { skip++; } continue; }
                    if (b == IAC) { skip = 1; continue; }
                    if (inSubnegotiation) { continue; }
                    if (b == '\n') { Handle(Encoding.UTF8.GetString(line.ToArray()).Trim()); line.Clear(); }
                    else if (b >= ' ') { line.Add(b); }
                }
            }
        }
        finally
        {
            device.Opened(this, false);
            Dispose();
        }
    }

    private void Write(string text) => stream.Write(Encoding.UTF8.GetBytes(text));

    private void Handle(string line)
    {
        if (more != null) { Write(Page()); return; }
        switch (mode)
        {
            case Mode.User:
                if (line.Length == 0) { Write("\r\nUser Name:"); return; }
                user = line;
                mode = Mode.Password;
                Write($"{line}\r\nPassword:");
                return;
            case Mode.Password:
                if (user == device.Options.User && line == device.Options.Password)
                {
                    device.Log($"{user} logged in");
                    mode = Mode.Exec;
                    Write($"\r\n{Prompt()}");
                    return;
                }
                device.Log($"{user} refused");
                mode = Mode.User;
                closed = ++failures >= 3;
                Write($"\r\nLogin incorrect\r\n{(closed ? "" : "\r\nUser Name:")}");
                return;
        }
        string output = Command(line);
        if (closed) { return; }
        more = new Queue<string>(output.Length == 0 ? [] : output.Split("\r\n"));
        Write($"{line}\r\n{Page()}");
    }

    /// <summary>The next page of the answer, ending in the more marker or, on the last page, the prompt.</summary>
    private string Page()
    {
        var page = new StringBuilder();
        for (int n = 0; more.Count > 0 && (pageLines == 0 || n < pageLines); n++) { page.Append(more.Dequeue()).Append("\r\n"); }
        if (more.Count > 0) { return page.Append("--More--").ToString(); }
        more = null;
        return page.Append(Prompt()).ToString();
    }

    private string Prompt() => device.Prompt(mode switch
    {
        Mode.Exec => ">",
        Mode.Config => "(config)#",
        Mode.Interface => "(config-if)#",
        _ => "#",
    });

    private string Command(string line)
    {
        Match m;
        if (line.Length == 0) { return string.Empty; }
        if (line == "exit")
        {
            closed = mode is Mode.Exec or Mode.Privileged;
            mode = mode == Mode.Interface ? Mode.Config : mode == Mode.Config ? Mode.Privileged : mode;
            return string.Empty;
        }
        if (line == "end" && mode >= Mode.Config) { mode = Mode.Privileged; return string.Empty; }
        if (mode == Mode.Exec && line == "enable") { mode = Mode.Privileged; return string.Empty; }
        if (mode == Mode.Privileged)
        {
            if ((m = Regex.Match(line, @"^terminal length (\d+)$")).Success && device.Options.PageLines == 0) { pageLines = int.Parse(m.Groups[1].Value); return string.Empty; }
            if (Regex.IsMatch(line, @"^sh(ow)? poe counter$")) { return PoeListing(); }
            if ((m = Regex.Match(line, @"^sh(ow)? interface port eth 1/0/(\d+)(?:-(\d+))? descriptions$")).Success)
            {
                int first = int.Parse(m.Groups[2].Value);
                return Descriptions(first, m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : first);
            }
            if (Regex.IsMatch(line, @"^configure( terminal)?$")) { mode = Mode.Config; return string.Empty; }
        }
        if (mode == Mode.Config && (m = Regex.Match(line, @"^interface port (\d+)$")).Success)
        {
            int n = int.Parse(m.Groups[1].Value);
            if (n < 1 || n > device.Ports.Length) { return $"% No port {n}"; }
            port = n;
            mode = Mode.Interface;
            return string.Empty;
        }
        if (mode == Mode.Interface) { return PortCommand(line); }
        return $"% Invalid command: {line}";
    }

    private string PortCommand(string line)
    {
        Match m;
        lock (device.Ports)
        {
            SwitchPort p = device.Ports[port - 1];
            if ((m = Regex.Match(line, "^poe (enable|disable)$")).Success)
            {
                bool on = m.Groups[1].Value == "enable";
                if (on && !p.Power && device.Ports.Count(x => x.Power) >= device.Options.Budget) { return "% PoE power budget exceeded"; }
                p.Power = on;
            }
            else if ((m = Regex.Match(line, "^(no )?description(?: (.+))?$")).Success && m.Groups[1].Success != m.Groups[2].Success)
            {
                if (m.Groups[2].Value.Length > 64) { return "% Description longer than 64 characters"; }
                p.Name = m.Groups[2].Value;
            }
            else { return $"% Invalid command: {line}"; }
            device.Unsaved = true;
            device.Log($"port {port}: {line}");
            return string.Empty;
        }
    }

    private string PoeListing()
    {
        lock (device.Ports)
        {
            return string.Join("\r\n", new[] { "Port     Admin", "-------- --------" }
                .Concat(device.Ports.Select((p, i) => $"{$"1/0/{i + 1}",-9}{(p.Power ? "Enable" : "Disable")}")));
        }
    }

    /// <summary>The listing of ports first to last; the name column is as wide as the longest name.</summary>
    private string Descriptions(int first, int last)
    {
        lock (device.Ports)
        {
            var shown = device.Ports.Select((p, i) => (p, n: i + 1)).Where(x => x.n >= first && x.n <= last).ToList();
            int width = Math.Max(11, shown.Select(x => x.p.Name.Length).DefaultIfEmpty(0).Max()) + 2;
            return string.Join("\r\n", new[] { $"Port     {"Description".PadRight(width)}Status", $"-------- {new string('-', width - 2)}  ------" }
                .Concat(shown.Select(x => $"{$"1/0/{x.n}",-9}{x.p.Name.PadRight(width)}{(x.p.Power ? "Up" : "Down")}")));
        }
    }
}
