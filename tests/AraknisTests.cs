using SOLNOTEC.BaseClass;
using SOLNOTEC.Devices;
using Xunit;

namespace Tests;

public class AraknisTests : IDisposable
{
    private readonly Lab lab = new();

    public void Dispose() => lab.Dispose();

    [Fact]
    public void Link_reads_each_port_with_name_and_power()
    {
        var device = lab.Start("127.0.0.11");
        device.Ports[2].Power = false;
        var added = new List<SOLNOTECBaseDevice>();
        var araknis = new SOLNOTECAraknis { onAdd = added.Add, onConsole = Console.WriteLine };
        araknis.Link("127.0.0.11", "araknis", "araknis");
        Assert.True(araknis.isLinked);
        Assert.Equal("Switch", araknis.Model);
        Assert.Equal(new[] { "Camera", "Port 2", "Door", "Access Point Conference Room" }, araknis.Ports.Select(x => x.Name));
        Assert.Equal(new[] { true, true, false, true }, araknis.Ports.Select(x => x.isOn));
        Assert.Equal(araknis.Ports, added);
    }
}
