// Stand-in PoE switch (a device, not rebuilt): runs until stopped.
using AraknisSwitch;

var device = new StandInSwitch(SwitchOptions.Parse(args));
device.Start();
var stop = new ManualResetEventSlim();
Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
stop.Wait();
device.Dispose();
