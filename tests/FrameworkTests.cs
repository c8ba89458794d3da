/*
 * Tests framework helpers one at a time. SOLNOTECDebugSwitch turns on when a flag file named after
 * the assembly exists in CRESTRON_LOGS, or when alsoOn returns true. SOLNOTECHomeVersion reads the
 * version through the console command handler and caches the result after a limited number of
 * tries. The other tests cover the capacity of the list interlock, the fade-to-ticks conversion of
 * switch devices and the texts of the weather types.
 */
using System.Reflection;
using Crestron.SimplSharp;
using SOLNOTEC.BaseClass;
using SOLNOTEC.License;
using SOLNOTEC.SDK.Device;
using Xunit;

namespace Tests;

public class FrameworkTests
{
    [Fact]
    public void Debug_follows_the_flag_file_and_alsoOn()
    {
        Directory.CreateDirectory("CRESTRON_LOGS");
        string flag = Path.Combine("CRESTRON_LOGS", typeof(SOLNOTECDebugSwitch).Assembly.GetName().Name);
        // Deleting the flag first makes the switch start off.
        File.Delete(flag);
        TextWriter console = Console.Out;
        var printed = new StringWriter();
        // Console output is captured to check the debug messages; the finally block restores it
        // even when an assertion fails.
        Console.SetOut(printed);
        var changes = new List<bool>();
        try
        {
            using var debug = new SOLNOTECDebugSwitch(typeof(SOLNOTECDebugSwitch).Assembly, "Module", false) { onChanged = changes.Add };
            debug.Start();
            // Logged while debug is off, so "before" must not appear in the captured text.
            debug.Log("before");
            File.WriteAllText(flag, "");
            Assert.True(Lab.Until(() => debug.isOn));
            debug.Log("while on");
            File.Delete(flag);
            // Two changes means the switch turned on and then off again.
            Assert.True(Lab.Until(() => !debug.isOn && changes.Count == 2));
            // alsoOn returning true turns debug on with no flag file present.
            using var also = new SOLNOTECDebugSwitch(typeof(SOLNOTECDebugSwitch).Assembly, "Module", false) { alsoOn = () => true };
            also.Start();
            Assert.True(also.isOn);
        }
        finally { Console.SetOut(console); }
        Assert.Equal([true, false], changes);
        string text = printed.ToString();
        Assert.Contains("Module (1.0.0.0) now in debug mode", text);
        Assert.Contains("Module (1.0.0.0) no longer in debug mode", text);
        Assert.Contains("while on", text);
        Assert.DoesNotContain("before", text);
    }

    [Fact]
    public void Home_version_is_read_under_Firmware_else_Software_with_three_tries()
    {
        // Clears the private static cache through reflection so each part reads the version again;
        // these field names must match the class.
        static void forget()
        {
            typeof(SOLNOTECHomeVersion).GetField("homeVersion", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "");
            typeof(SOLNOTECHomeVersion).GetField("attempts", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
        }
        forget();
        CrestronConsole.ControlSystemCommandHandler = null;
        // With no handler the version is empty; atLeast then gives true only when its third
        // argument is true.
        Assert.True(SOLNOTECHomeVersion.atLeast(9, 9, true));
        Assert.False(SOLNOTECHomeVersion.atLeast(1, 0));
        Assert.Equal("", SOLNOTECHomeVersion.version());
        CrestronConsole.ControlSystemCommandHandler = x => x == "version" ? "Software 2.8\r\nFirmware: v3.1.2.45 (Oct 2026)" : "";
        // The earlier atLeast, atLeast and version calls used up the three tries, so the new
        // handler is not asked until forget resets them.
        Assert.Equal("", SOLNOTECHomeVersion.version());
        forget();
        Assert.Equal("3.1.2.45", SOLNOTECHomeVersion.version());
        Assert.True(SOLNOTECHomeVersion.atLeast(3, 1) && SOLNOTECHomeVersion.atLeast(2, 9));
        Assert.False(SOLNOTECHomeVersion.atLeast(3, 2));
        forget();
        // With no Firmware line, the number after Software is used.
        CrestronConsole.ControlSystemCommandHandler = x => "Software version 4.0";
        Assert.Equal("4.0", SOLNOTECHomeVersion.version());
        CrestronConsole.ControlSystemCommandHandler = null;
    }

    [Fact]
    public void List_interlock_selects_the_mode_while_the_list_has_room()
    {
        // With room for 2 modes, "Max" is refused once Low and High are held, so High stays
        // current; choosing a mode already held still works.
        var list = new CPLLCSDKDeviceListInterlock(null, new SOLNOTECListButtonsDevice { Name = "Fan" }, "Speed", 2);
        Assert.Equal("", list.Current);
        list.setMode("Low");
        Assert.Equal("Low", list.Current);
        list.setMode("High");
        list.setMode("Max");
        Assert.Equal("High", list.Current);
        list.setMode("Low");
        Assert.Equal("Low", list.Current);
    }

    private class Dimmer : SOLNOTECSwitchDevice
    {
        public readonly List<string> calls = [];
        /// <summary>
        /// Each override records TT at the moment it runs, which shows the fade was stored before
        /// the override was called.
        /// </summary>
        public override void setOn() => calls.Add($"on {TT}");
        public override void setOff() => calls.Add($"off {TT}");
        public override void setI() => calls.Add($"I {I} {TT}");
    }

    [Fact]
    public void Switch_device_stores_the_fade_before_the_override_and_converts_it_to_ticks()
    {
        var dimmer = new Dimmer { TTunitMs = 100 };
        dimmer.setOn(1550);
        // At 100 ms a tick, 1550 ms gives 15, so the 50 ms remainder is dropped.
        Assert.Equal(15, dimmer.TTdevice);
        dimmer.setOff(200);
        dimmer.setI(40, 300);
        Assert.Equal(["on 1550", "off 200", "I 40 300"], dimmer.calls);
        dimmer.TTdevice = 20;
        // 20 ticks at 100 ms give 2000 ms.
        Assert.Equal(2000, dimmer.TT);
        dimmer.TTunitMs = 0;
        // With a unit of 0 no conversion is made and TTdevice reads the milliseconds.
        Assert.Equal(2000, dimmer.TTdevice);
    }

    [Fact]
    public void Weather_texts_show_only_what_the_station_has()
    {
        var station = new SOLNOTECWeatherDevice { ID = "7", Name = "Roof", hasTemperature = true, temperature = 71, hasRain = true, rainToday = 0.5, hasLightning = true, lightningCount = 3, lightningDistance = 9 };
        station.forecast.Add(new SOLNOTECWeatherForecast { conditions = "Sunny", high = 80, low = 60, precipChance = 10 });
        // Only measurements whose has flag is set appear, and the forecast shows as its count.
        Assert.Equal("Device(7) Roof  71F Rain( False, 0.5 ) Lightning(3, 9), forecast(1)", station.ToString());
        Assert.EndsWith(" Sunny, 80 60, 10", station.forecast[0].ToString());
        // The headline is not part of the alert's text.
        Assert.StartsWith("Event(Flood,Severe) from ", new SOLNOTECWeatherAlert { eventName = "Flood", severity = "Severe", headline = "unseen" }.ToString());
    }
}
