// The controller's part and no more: creates the driver's Platform, applies its configuration step as
// the controller would, shows each paired device with its relays and, when asked, sends one relay
// command to a slot.
using System.Net;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using SOLNOTEC.Networking;
using SOLNOTEC.SDK.Araknis.Platform;
using SOLNOTEC.SDK.Platform;

// Parses option pairs over the defaults, points SSDP and SDDP at the given endpoints and builds
// the Platform. It fills the configuration step's three text items from the options and applies
// the step --apply times. It then waits up to --wait seconds for as many paired devices as
// addresses were listed (at least one) and prints them. If --command is set, it runs that command
// on the paired device numbered --device, counted from 1, and prints again.
var o = new Dictionary<string, string>
{
    ["--user"] = "araknis", ["--password"] = "", ["--addresses"] = "",
    ["--ssdp"] = "127.0.0.1:1900", ["--sddp"] = "127.0.0.1:1902",
    ["--wait"] = "30", ["--retry"] = "30", ["--apply"] = "1",
    ["--device"] = "1", ["--slot"] = "0", ["--command"] = "", ["--value"] = "",
};
// Arguments are taken two at a time, so a last argument without a value is ignored; an unknown
// option exits with code 2 before anything is built.
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (!o.ContainsKey(args[i])) { Console.Error.WriteLine($"unknown option {args[i]}; options: {string.Join(" ", o.Keys)}"); return 2; }
    o[args[i]] = args[i + 1];
}
SOLNOTECSsdp.Endpoint = IPEndPoint.Parse(o["--ssdp"]);
SOLNOTECSddp.Endpoint = IPEndPoint.Parse(o["--sddp"]);

var creation = new DriverControllerCreationArgs();
// The using declaration disposes the platform when any return below leaves the program.
using var platform = new Platform(creation, new DriverImplementationResources()) { linkRetrySeconds = double.Parse(o["--retry"]) };

// The step and its text items as the definition lists them: username, password, addresses.
ConfigurationItem step = creation.Definition.Items.First(x => x.Kind == ConfigurationItemKind.Step);
// texts[0] to texts[2] throw if the step has fewer than three text items.
List<ConfigurationItem> texts = creation.Definition.Items.Where(x => x.StepId == step.Id && x.Kind == ConfigurationItemKind.Text).ToList();
var values = new Dictionary<string, DriverEntityValue?>
{
    [texts[0].Id] = new DriverEntityValue(o["--user"]),
    [texts[1].Id] = new DriverEntityValue(o["--password"]),
    [texts[2].Id] = new DriverEntityValue(o["--addresses"]),
};
// If --apply is 0 the loop never runs and errors stays null, so the wait below still uses the full
// --wait.
ConfigurationItemErrors errors = null;
for (int i = 0; i < int.Parse(o["--apply"]); i++)
{
    errors = platform.ConfigurationController.ApplyConfiguration(DataDrivenConfigurationController.ApplyConfigurationAction.Setup, step.Id, values);
    // An error keyed by the empty string belongs to the whole step and is printed as "step".
    Console.WriteLine(errors == null ? $"step {step.Id}: accepted" : $"step {step.Id}: " + string.Join("; ", errors.Select(x => $"{(x.Key == "" ? "step" : x.Key)}: {x.Value}")));
}

// Blank pieces are not counted, so "a, b" splits into "a", "" and "b" and gives 2.
int listed = o["--addresses"].Split(',', ';', ' ').Count(x => x.Trim() != "");
// When the last apply returned errors, the deadline is now and the loop below does not wait at
// all.
DateTime end = DateTime.UtcNow.AddSeconds(errors == null ? double.Parse(o["--wait"]) : 0);
// Math.Max makes it wait for one device even when no address was listed, checking every 200 ms
// until the deadline.
while (platform.PairedDevices.Count < Math.Max(1, listed) && DateTime.UtcNow < end) { Thread.Sleep(200); }
show();

// When fewer devices are paired than --device asks for, the command is skipped without a message.
if (o["--command"] != "" && platform.PairedDevices.Count >= int.Parse(o["--device"]))
{
    CPLLCSDKPairedListRelays device = platform.PairedDevices[int.Parse(o["--device"]) - 1];
    int slot = int.Parse(o["--slot"]);
    Console.WriteLine($"{o["--command"]} slot {slot} {o["--value"]}");
    switch (o["--command"])
    {
        case "on": device.on(slot); break;
        case "off": device.off(slot); break;
        case "toggle": device.toggle(slot); break;
        // An empty --value gives a 5 second cycle.
        case "cycle": device.cycle(slot, int.Parse(o["--value"] == "" ? "5" : o["--value"])); break;
        case "name": device.name(slot, o["--value"]); break;
        // The device list was already printed once before this exit with code 2.
        default: Console.Error.WriteLine("commands: on off toggle cycle name"); return 2;
    }
    show();
    // The pause is the cycle's seconds plus 2, so the last listing is taken after the cycle time
    // has run out.
    if (o["--command"] == "cycle")
    {
        Thread.Sleep(TimeSpan.FromSeconds(int.Parse(o["--value"] == "" ? "5" : o["--value"]) + 2));
        show();
    }
}
return 0;

// Prints the paired count, then for each device its ID, quoted name, category and web page, and
// each slot's name and on or off state; States is indexed by the same slot numbers as Names.
void show()
{
    Console.WriteLine($"{platform.PairedDevices.Count} paired device(s)");
    foreach (CPLLCSDKPairedListRelays device in platform.PairedDevices)
    {
        Console.WriteLine($"{device.Device.ID} \"{device.Device.Name}\" {device.Category} {device.WebPage}");
        for (int slot = 0; slot < device.Names.Length; slot++) { Console.WriteLine($"  slot {slot}: {device.Names[slot]} {(device.States[slot] ? "on" : "off")}"); }
    }
}
