using System.Reflection;
using AraknisSwitch;
using SOLNOTEC.Devices;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

/// <summary>Starts stand-in switches on loopback addresses, Telnet port 23, and stops them.</summary>
public sealed class Lab : IDisposable
{
    private readonly List<StandInSwitch> started = [];

    public StandInSwitch Start(string address, Action<SwitchOptions> configure = null)
    {
        var options = new SwitchOptions { Address = address, Ports = 4, Names = ["Camera", "", "Door", "Access Point Conference Room"] };
        // This must run before the switch is built, because StandInSwitch sizes its Ports array
        // from these options in its constructor.
        configure?.Invoke(options);
        var device = new StandInSwitch(options) { Log = _ => { } };
        device.Start();
        started.Add(device);
        return device;
    }

    public void Dispose() => started.ForEach(x => x.Dispose());

    /// <summary>Makes the last refresh request long past, as if the 20 seconds had gone by.</summary>
    public static void Rewind(SOLNOTECAraknis araknis) =>
        typeof(SOLNOTECAraknis).GetField("lastRefreshRequest", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(araknis, DateTime.MinValue);

    public static bool Until(Func<bool> condition, double seconds = 5)
    {
        DateTime end = DateTime.UtcNow.AddSeconds(seconds);
        // The condition is checked before each sleep, so one that already holds returns true at
        // once. With the default 5 seconds, that allows about 100 checks before returning false.
        while (!condition()) { if (DateTime.UtcNow > end) { return false; } Thread.Sleep(50); }
        return true;
    }
}
