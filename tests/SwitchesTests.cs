/*
 * Tests SOLNOTECAraknisSwitches, which links a set of switches by listed addresses or by those
 * found through SSDP and SDDP. The tests check that each switch is added once, how a rejected
 * login on a listed or found switch is reported, which address checkLogin tries, and that a linked
 * switch describes itself and polls its ports. They also check that Dispose reaches every switch.
 * Manager keeps each discovery to one second and gathers the added devices, errors and invalid
 * login counts.
 */
using System.Net;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Devices;
using SOLNOTEC.Networking;
using Xunit;

namespace Tests;

public class SwitchesTests : IDisposable
{
    private readonly Lab lab = new();
    private readonly List<SOLNOTECBaseDevice> added = [];
    private readonly List<string> errors = [];
    private int invalidLogins;

    public SwitchesTests()
    {
        // These endpoints are static and some tests point them at a switch, so each test resets
        // them here.
        SOLNOTECSsdp.Endpoint = new IPEndPoint(IPAddress.Loopback, 19000);
        SOLNOTECSddp.Endpoint = new IPEndPoint(IPAddress.Loopback, 19002);
    }

    public void Dispose() => lab.Dispose();

    private SOLNOTECAraknisSwitches Manager() => new() { ssdpSeconds = 1, sddpSeconds = 1, onAdd = added.Add, onError = errors.Add, onInvalidLogin = () => invalidLogins++ };

    [Fact]
    public void Link_adds_each_listed_switch_once()
    {
        lab.Start("127.0.0.31");
        lab.Start("127.0.0.32");
        var manager = Manager();
        // Duplicates, padding and a blank entry still give two switches, trimmed and in first-seen
        // order; the second Link adds nothing more.
        string[] addresses = ["127.0.0.31", " 127.0.0.32 ", "127.0.0.31", ""];
        Assert.True(manager.Link("araknis", "araknis", addresses));
        Assert.True(manager.Link("araknis", "araknis", addresses));
        Assert.Equal(["127.0.0.31", "127.0.0.32"], manager.Switches.Select(x => x.Address));
        Assert.Equal(manager.Switches, added);
    }

    [Fact]
    public void Link_adds_the_switches_that_SSDP_and_SDDP_find()
    {
        // Only the answers from .33 and .34 lead to switches; .35 answers SSDP with a different
        // Server text and is not added.
        lab.Start("127.0.0.33", o => { o.SsdpPort = 19000; o.Server = "Linux UPnP/1.0 Switch 2025376475"; });
        lab.Start("127.0.0.34", o => { o.SddpPort = 19002; o.Type = "2025376475"; });
        lab.Start("127.0.0.35", o => { o.SsdpPort = 19000; o.Server = "Linux UPnP/1.0 Camera"; });
        SOLNOTECSsdp.Endpoint = new IPEndPoint(IPAddress.Parse("127.0.0.33"), 19000);
        SOLNOTECSddp.Endpoint = new IPEndPoint(IPAddress.Parse("127.0.0.34"), 19002);
        var manager = Manager();
        Assert.True(manager.Link("araknis", "araknis"));
        SOLNOTECSsdp.Endpoint = new IPEndPoint(IPAddress.Parse("127.0.0.35"), 19000);
        manager.useSddp = false;
        // With SSDP pointed at .35 and SDDP turned off, the second Link still succeeds but adds
        // nothing.
        Assert.True(manager.Link("araknis", "araknis"));
        Assert.Equal(["127.0.0.33", "127.0.0.34"], manager.Switches.Select(x => x.Address));
    }

    [Fact]
    public void A_rejected_login_on_a_found_switch_fails_the_link_unless_it_matched_strictly()
    {
        // Each found switch rejects the login; link is true only when Link succeeds and keeps no
        // switch. The first and third cases expect a failed Link and the second and fourth a
        // successful one, and every case counts an invalid login, hence 4.
        bool link(string address, Action<AraknisSwitch.SwitchOptions> answer)
        {
            // The switch in each case stops when the call returns, so the next case can start a
            // new one at the same address.
            using var found = new Lab();
            found.Start(address, o => { o.Password = "other"; answer(o); });
            SOLNOTECSsdp.Endpoint = new IPEndPoint(IPAddress.Parse(address), 19000);
            SOLNOTECSddp.Endpoint = new IPEndPoint(IPAddress.Parse(address), 19002);
            var manager = Manager();
            return manager.Link("araknis", "araknis") && manager.Switches.Count == 0;
        }
        Assert.False(link("127.0.0.36", o => { o.SsdpPort = 19000; o.Server = "2025376475"; }));
        Assert.True(link("127.0.0.36", o => { o.SsdpPort = 19000; o.Server = "2025381361"; }));
        Assert.False(link("127.0.0.37", o => { o.SddpPort = 19002; o.Type = "2025376475"; }));
        Assert.True(link("127.0.0.37", o => { o.SddpPort = 19002; o.Type = "2025376475"; o.SddpModel = "2025381361"; }));
        Assert.Equal(4, invalidLogins);
    }

    [Fact]
    public void Link_reports_a_bad_login_once_and_no_switch_as_an_error()
    {
        lab.Start("127.0.0.38");
        lab.Start("127.0.0.39");
        var manager = Manager();
        // A blank user counts as an invalid login and is not an error; a wrong password on two
        // switches counts only once more and gives a single error entry.
        Assert.True(manager.Link(" ", "araknis", ["127.0.0.38"]));
        Assert.Equal(1, invalidLogins);
        Assert.Empty(errors);
        Assert.True(manager.Link("araknis", "wrong", ["127.0.0.38", "127.0.0.39"]));
        Assert.Equal(2, invalidLogins);
        Assert.Equal(["2025374289"], errors);
        // When no switch answers, Link fails, a second error is added and Switches stays empty.
        Assert.False(manager.Link("araknis", "araknis", ["127.0.0.40"]));
        Assert.Equal(2, errors.Count);
        Assert.Empty(manager.Switches);
    }

    [Fact]
    public void checkLogin_tries_the_first_address_or_else_a_known_switch()
    {
        lab.Start("127.0.0.41");
        var manager = Manager();
        // With no addresses and no linked switch the answer is null; an empty password gives false
        // without asking a switch; blank entries are skipped, but only the first real address is
        // tried, so .42, which does not answer, gives null even though .41 would accept.
        Assert.Null(manager.checkLogin("araknis", "araknis"));
        Assert.False(manager.checkLogin("araknis", ""));
        Assert.True(manager.checkLogin("araknis", "araknis", ["", "127.0.0.41"]));
        Assert.False(manager.checkLogin("araknis", "wrong", ["127.0.0.41"]));
        Assert.Null(manager.checkLogin("araknis", "araknis", ["127.0.0.42", "127.0.0.41"]));
        manager.Link("araknis", "araknis", ["127.0.0.41"]);
        Assert.True(manager.checkLogin("araknis", "araknis"));
        Assert.False(manager.checkLogin("araknis", "wrong"));
    }

    [Fact]
    public void A_linked_switch_describes_itself_and_polls_its_ports()
    {
        var device = lab.Start("127.0.0.43");
        var manager = Manager();
        manager.Link("araknis", "araknis", ["127.0.0.43"]);
        var found = manager.Switches.Single();
        Assert.Equal("Switch127_0_0_43", found.ID);
        // The text ends with a space after the port count.
        Assert.Equal("Switch \"Switch\" IP:127.0.0.43, Ports:4 ", found.ToString());
        device.Ports[0].Power = false;
        // After Lab.Rewind on the switch, pollingUpdate is expected to read the port change right
        // away.
        Lab.Rewind(found.Switch);
        found.pollingUpdate();
        Assert.False(found.Ports[0].isOn);
    }

    [Fact]
    public void Dispose_disposes_every_switch()
    {
        var first = lab.Start("127.0.0.44");
        var second = lab.Start("127.0.0.45");
        var manager = Manager();
        manager.Link("araknis", "araknis", ["127.0.0.44", "127.0.0.45"]);
        // Both switches are left mid-cycle; Dispose should keep either port from being turned back
        // on.
        manager.Switches.ForEach(x => x.Ports[0].setCycle(1));
        manager.Dispose();
        Thread.Sleep(1500);
        Assert.False(first.Ports[0].Power || second.Ports[0].Power);
    }
}
