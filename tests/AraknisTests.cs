/*
 * Tests SOLNOTECAraknis against switches that Lab starts at loopback addresses, one address per
 * test so the tests never share a switch. Linking should read every port with its name and power,
 * keep the ports when relinking to the same switch and replace them for another switch. Bad
 * addresses and logins are reported through callbacks, and Refresh reads the switch only after a
 * pause. The tests also cover raw commands, power, cycle and rename commands, Dispose during a
 * cycle, and paged listings. Lab is disposed with each test instance, which stops that test's
 * switches.
 */
using SOLNOTEC.BaseClass;
using SOLNOTEC.Devices;
using Xunit;

namespace Tests;

public class AraknisTests : IDisposable
{
    private readonly Lab lab = new();
    private readonly List<SOLNOTECBaseDevice> updated = [];
    private readonly List<string> errors = [];

    public void Dispose() => lab.Dispose();

    /// <summary>
    /// Links with the default login and sends updates and error texts into the class's lists so
    /// tests can check them.
    /// </summary>
    private SOLNOTECAraknis Linked(string address)
    {
        var araknis = new SOLNOTECAraknis { onUpdate = updated.Add, onError = errors.Add };
        araknis.Link(address, "araknis", "araknis");
        return araknis;
    }

    [Fact]
    public void Link_reads_each_port_with_name_and_power()
    {
        var device = lab.Start("127.0.0.11");
        // Ports[2] is the third port, which is why the expected powers read true, true, false,
        // true.
        device.Ports[2].Power = false;
        var added = new List<SOLNOTECBaseDevice>();
        var araknis = new SOLNOTECAraknis { onAdd = added.Add };
        araknis.Link("127.0.0.11", "araknis", "araknis");
        Assert.True(araknis.isLinked);
        Assert.Equal("Switch", araknis.Model);
        Assert.Equal(["Camera", "Port 2", "Door", "Access Point Conference Room"], araknis.Ports.Select(x => x.Name));
        Assert.Equal([true, true, false, true], araknis.Ports.Select(x => x.isOn));
        // onAdd receives the same port objects as Ports, in port order.
        Assert.Equal(araknis.Ports, added);
    }

    [Fact]
    public void Link_to_another_switch_replaces_the_ports_and_the_same_one_keeps_them()
    {
        lab.Start("127.0.0.23");
        var other = lab.Start("127.0.0.24", o => { o.Ports = 2; o.Names = ["Gate", "Bell"]; });
        other.Ports[0].Power = false;
        var araknis = Linked("127.0.0.23");
        AraknisPort first = araknis.Ports[0];
        araknis.Link("127.0.0.23", "araknis", "araknis");
        Assert.Same(first, araknis.Ports[0]);
        // This one-second cycle is still pending when the link moves to another switch; the
        // assertion further down expects port 1 of that other switch to stay off for 4 seconds.
        first.setCycle(1);
        araknis.Link("127.0.0.24", "araknis", "araknis");
        Assert.Equal(["Gate", "Bell"], araknis.Ports.Select(x => x.Name));
        Assert.Equal([false, true], araknis.Ports.Select(x => x.isOn));
        Assert.False(Lab.Until(() => other.Ports[0].Power, 4));
        // No switch answers at this address, so the link drops and the old ports are cleared.
        araknis.Link("127.0.0.25", "araknis", "araknis");
        Assert.False(araknis.isLinked);
        Assert.Empty(araknis.Ports);
    }

    [Fact]
    public void Link_reports_a_bad_address_or_login()
    {
        lab.Start("127.0.0.12");
        int ip = 0, login = 0;
        bool link(string address, string user, string password)
        {
            var araknis = new SOLNOTECAraknis { onInvalidIP = () => ip++, onInvalidLogin = () => login++ };
            araknis.Link(address, user, password);
            return araknis.isLinked;
        }
        // A blank address counts as a bad address; a blank user, an empty password and a wrong
        // password each count as a bad login, giving 3; an address that does not answer counts as
        // a bad address again.
        Assert.False(link(" ", "araknis", "araknis"));
        Assert.Equal((1, 0), (ip, login));
        Assert.False(link("127.0.0.12", " ", "araknis"));
        Assert.False(link("127.0.0.12", "araknis", ""));
        Assert.False(link("127.0.0.12", "araknis", "wrong"));
        Assert.Equal((1, 3), (ip, login));
        Assert.False(link("127.0.0.13", "araknis", "araknis"));
        Assert.Equal((2, 3), (ip, login));
    }

    [Fact]
    public void Refresh_waits_20_seconds_then_updates_the_changed_ports()
    {
        var device = lab.Start("127.0.0.14");
        var araknis = Linked("127.0.0.14");
        // Ports[1] and Ports[3] are ports 2 and 4, which are the Numbers expected in updated.
        lock (device.Ports) { device.Ports[1].Power = false; device.Ports[3].Name = "Lobby"; }
        // Just after Link, Refresh reports nothing; only after Lab.Rewind is the second Refresh
        // expected to read the switch and report the changed ports.
        araknis.Refresh();
        Assert.Empty(updated);
        Lab.Rewind(araknis);
        araknis.Refresh();
        Assert.Equal([2, 4], updated.Cast<AraknisPort>().Select(x => x.Number));
        Assert.False(araknis.Ports[1].isOn);
        Assert.Equal("Lobby", araknis.Ports[3].Name);
    }

    [Fact]
    public void checkLogin_tells_accepted_rejected_and_unanswered()
    {
        lab.Start("127.0.0.15");
        var araknis = new SOLNOTECAraknis();
        Assert.True(araknis.checkLogin("127.0.0.15", "araknis", "araknis"));
        Assert.False(araknis.checkLogin("127.0.0.15", "araknis", "wrong"));
        // checkLogin gives null for an address that does not answer, and it never fills Ports.
        Assert.Null(araknis.checkLogin("127.0.0.16", "araknis", "araknis"));
        Assert.Empty(araknis.Ports);
    }

    [Fact]
    public void Command_returns_the_switch_answer_without_echo_or_prompt()
    {
        lab.Start("127.0.0.15");
        var araknis = Linked("127.0.0.15");
        // Lines end in "\n", not "\r\n", and the echo and prompt are removed; the name column is
        // 13 wide because "Description" has 11 characters and 2 are added.
        Assert.Equal("Port     Description  Status\n-------- -----------  ------\n1/0/3    Door         Up",
            araknis.Command("show interface port eth 1/0/3 descriptions"));
        Assert.StartsWith("% Invalid command", araknis.Command("reload"));
    }

    [Fact]
    public void Port_power_follows_the_commands_and_a_refused_one_reverts()
    {
        // With a budget of 3, at most three ports may be powered: after port 2 is switched off,
        // toggling it on would make four, the switch refuses, an error starting with
        // TELNETBADRESPONSE is sent and isOn goes back to false. Switching port 1 off frees room,
        // so the next toggle is accepted.
        var device = lab.Start("127.0.0.17", o => o.Budget = 3);
        var araknis = Linked("127.0.0.17");
        AraknisPort port = araknis.Ports[1];
        port.setOpen();
        Assert.False(device.Ports[1].Power);
        Assert.False(port.isOn);
        port.setToggle();
        Assert.False(device.Ports[1].Power);
        Assert.False(port.isOn);
        Assert.Contains(errors, x => x.StartsWith(SOLNOTEC_String.TELNETBADRESPONSE));
        araknis.Ports[0].setOpen();
        port.setToggle();
        Assert.True(device.Ports[1].Power);
        Assert.True(port.isOn);
        // setClose on a port that is already on leaves its power on.
        port.setClose();
        Assert.True(device.Ports[1].Power);
    }

    [Fact]
    public void Cycle_switches_off_now_and_on_after_the_seconds()
    {
        var device = lab.Start("127.0.0.18");
        var araknis = Linked("127.0.0.18");
        araknis.Ports[0].setCycle(1);
        Assert.False(device.Ports[0].Power);
        Assert.True(araknis.Ports[0].isCycling);
        Assert.True(Lab.Until(() => device.Ports[0].Power));
        Assert.True(araknis.Ports[0].isOn);
    }

    [Fact]
    public void Name_renames_the_port_and_a_blank_one_sends_nothing()
    {
        var device = lab.Start("127.0.0.19");
        var araknis = Linked("127.0.0.19");
        var log = new List<string>();
        device.Log = log.Add;
        // The name is trimmed before it is sent; a blank name sends no command, so the log holds
        // only the login and one description, and there is only one update.
        araknis.Ports[1].setName(" Lobby ");
        Assert.Equal("Lobby", device.Ports[1].Name);
        Assert.Equal("Lobby", araknis.Ports[1].Name);
        araknis.Ports[1].setName(" ");
        Assert.Equal(["araknis logged in", "port 2: description Lobby"], log);
        Assert.Single(updated);
    }

    [Fact]
    public void Dispose_ends_a_pending_cycle()
    {
        var device = lab.Start("127.0.0.20");
        var araknis = Linked("127.0.0.20");
        araknis.Ports[0].setCycle(1);
        // Dispose comes before the one-second cycle ends, so the port is expected to still be off
        // three seconds later.
        araknis.Dispose();
        Thread.Sleep(3000);
        Assert.False(device.Ports[0].Power);
    }

    [Fact]
    public void Listings_are_read_across_pages_by_their_header_up_to_port_48()
    {
        // Pages of 7 lines force the listings to be read across several pages, and port 30's long
        // name widens the name column; of the 50 ports only 48 are read.
        lab.Start("127.0.0.21", o => { o.Ports = 50; o.PageLines = 7; o.Names = [.. Enumerable.Range(1, 50).Select(i => i == 30 ? "Uplink to the second floor rack" : $"P{i}")]; });
        var araknis = Linked("127.0.0.21");
        Assert.Equal(48, araknis.Ports.Count);
        Assert.Equal("Uplink to the second floor rack", araknis.Ports[29].Name);
        Assert.Equal("P48", araknis.Ports[47].Name);
        // A switch with no ports does not link and gives one error: TELNETREFRESHEMPTY followed by
        // the model "Switch".
        lab.Start("127.0.0.22", o => o.Ports = 0);
        Assert.False(Linked("127.0.0.22").isLinked);
        Assert.Equal($"{SOLNOTEC_String.TELNETREFRESHEMPTY} Switch", errors.Single());
    }
}
