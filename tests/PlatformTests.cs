/*
 * Tests the Platform driver against switches that Lab starts at loopback addresses. The tests
 * apply the configuration step with a password and address list and check the answers: accepted,
 * INVALIDLOGIN under the step key, or REQUIRED. They then check how the switch pairs as a power
 * controller, how relay commands reach its ports, the retry of a switch that was down, that
 * settings already tested are not tested again, and that Dispose ends the links. The discovery
 * endpoints are static, so the constructor resets them before each test builds its own Platform.
 */
using System.Net;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using SOLNOTEC.Networking;
using SOLNOTEC.SDK.Araknis.Platform;
using SOLNOTEC.SDK.Platform;
using Xunit;
using static Crestron.DeviceDrivers.EntityModel.DataDrivenConfigurationController.ApplyConfigurationAction;

namespace Tests;

public class PlatformTests : IDisposable
{
    private readonly Lab lab = new();
    private readonly Platform platform;

    public PlatformTests()
    {
        SOLNOTECSsdp.Endpoint = new IPEndPoint(IPAddress.Loopback, 19000);
        SOLNOTECSddp.Endpoint = new IPEndPoint(IPAddress.Loopback, 19002);
        // A one-second link retry keeps the retry test within its waits.
        platform = new Platform(new DriverControllerCreationArgs(), new DriverImplementationResources()) { linkRetrySeconds = 1 };
    }

    public void Dispose()
    {
        platform.Dispose();
        lab.Dispose();
    }

    /// <summary>
    /// Passes only the password and the addresses, keyed by their labels, with the Setup action on
    /// the DNC step unless told otherwise.
    /// </summary>
    private ConfigurationItemErrors Apply(string password, string addresses, DataDrivenConfigurationController.ApplyConfigurationAction action = Setup, string step = CPLLCSDKPlatform.DNC) =>
        platform.ConfigurationController.ApplyConfiguration(action, step, new Dictionary<string, DriverEntityValue?>
        {
            [CPLLCSDKPlatform.PASSWORD_LABEL] = new DriverEntityValue(password),
            [CPLLCSDKPlatform.IP_ADDRESS_LABEL] = new DriverEntityValue(addresses),
        });

    private CPLLCSDKPairedListRelays Paired()
    {
        // Waits up to 30 seconds for pairing and then requires exactly one paired device.
        Assert.True(Lab.Until(() => platform.PairedDevices.Count > 0, 30));
        return platform.PairedDevices.Single();
    }

    [Fact]
    public void Setup_pairs_the_switch_as_a_power_controller_with_a_relay_a_port()
    {
        lab.Start("127.0.0.51").Ports[2].Power = false;
        Assert.Null(Apply("araknis", "127.0.0.51"));
        CPLLCSDKPairedListRelays paired = Paired();
        Assert.Equal(DeviceUxCategory.PowerController, paired.Category);
        // The ID is "Switch" followed by the address with its dots turned into underscores.
        Assert.Equal("Switch127_0_0_51", paired.Device.ID);
        Assert.Equal(["Camera", "Port 2", "Door", "Access Point Conference Room"], paired.Names);
        Assert.Equal([true, true, false, true], paired.States);
    }

    [Fact]
    public void A_rejected_login_returns_INVALIDLOGIN_on_each_try_of_the_DNC_step()
    {
        lab.Start("127.0.0.52");
        // The login error is keyed by the empty string, which is the step itself; both Setup and
        // UpdateInstance return it on every try.
        Assert.Equal(CPLLCSDKPlatform.INVALIDLOGIN, Apply("wrong", "127.0.0.52")[""]);
        Assert.Equal(CPLLCSDKPlatform.INVALIDLOGIN, Apply("wrong", "127.0.0.52")[""]);
        Assert.Equal(CPLLCSDKPlatform.INVALIDLOGIN, Apply("wrong", "127.0.0.52", UpdateInstance)[""]);
        // On a step other than DNC the same wrong password returns null, and nothing pairs.
        Assert.Null(Apply("wrong", "127.0.0.52", UpdateInstance, "Other"));
        Thread.Sleep(500);
        Assert.Empty(platform.PairedDevices);
    }

    [Fact]
    public void An_empty_password_is_required_and_GoHome_checks_nothing()
    {
        // An empty password gives REQUIRED under the password label, while the GoHome step accepts
        // the same values without errors.
        Assert.Equal(CPLLCSDKPlatform.REQUIRED, Apply("", "127.0.0.53").Single(x => x.Key == CPLLCSDKPlatform.PASSWORD_LABEL).Value);
        Assert.Null(Apply("", "127.0.0.53", Setup, CPLLCSDKPlatform.GoHome));
    }

    [Fact]
    public void Relay_commands_reach_the_port_and_show_after_the_update()
    {
        var device = lab.Start("127.0.0.54");
        Apply("araknis", "127.0.0.54");
        CPLLCSDKPairedListRelays paired = Paired();
        // Relay numbers are port indexes counted from 0, and States is expected to change by the
        // time each call returns.
        paired.off(1);
        Assert.False(device.Ports[1].Power || paired.States[1]);
        paired.toggle(1);
        Assert.True(device.Ports[1].Power && paired.States[1]);
        paired.name(1, "Lobby");
        Assert.Equal("Lobby", device.Ports[1].Name);
        Assert.Equal("Lobby", paired.Names[1]);
        paired.cycle(0, 1);
        Assert.False(device.Ports[0].Power || paired.States[0]);
        Assert.True(Lab.Until(() => paired.States[0] && device.Ports[0].Power));
        paired.on(3);
        Assert.True(device.Ports[3].Power);
    }

    [Fact]
    public void A_switch_down_at_setup_is_linked_on_a_retry()
    {
        // Setup accepts an address where no switch answers yet; the retry pairs the switch after
        // it starts.
        Assert.Null(Apply("araknis", "127.0.0.55"));
        Thread.Sleep(1000);
        Assert.Empty(platform.PairedDevices);
        lab.Start("127.0.0.55");
        Assert.Equal("Switch127_0_0_55", Paired().Device.ID);
    }

    [Fact]
    public void The_same_settings_again_are_not_tested_again()
    {
        var device = lab.Start("127.0.0.56");
        Assert.Null(Apply("araknis", "127.0.0.56"));
        Paired();
        device.Dispose();
        // The new switch at the same address wants another password, but identical settings return
        // null without a new login; the trailing space makes the settings differ, so the login is
        // tried and rejected.
        lab.Start("127.0.0.56", o => o.Password = "changed");
        Assert.Null(Apply("araknis", "127.0.0.56"));
        Assert.Equal(CPLLCSDKPlatform.INVALIDLOGIN, Apply("araknis", "127.0.0.56 ")[""]);
    }

    [Fact]
    public void Dispose_ends_the_links()
    {
        var device = lab.Start("127.0.0.57");
        Apply("araknis", "127.0.0.57");
        Paired().cycle(0, 1);
        // Disposing during the one-second cycle leaves port 0 off.
        platform.Dispose();
        Thread.Sleep(1500);
        Assert.False(device.Ports[0].Power);
    }
}
