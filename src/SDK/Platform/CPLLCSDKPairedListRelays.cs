using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Platform
{
    /// <summary>
    /// A paired device shown to the controller as a list of relays: a relay device in each slot,
    /// the controller's relay commands by slot, and each slot's name and state as last shown.
    /// </summary>
    public class CPLLCSDKPairedListRelays
    {
        private readonly ICPLLCOwner owner;
        private readonly SOLNOTECRelayDevice[] relays;
        private readonly string[] slotNames;
        private readonly bool readOnly;

        /// <param name="item">What a relay is called; an empty slot shows it with its number.</param>
        /// <param name="count">How many slots.</param>
        /// <param name="hasWebInterface">The device has a web page at its address.</param>
        /// <param name="slotNames">Names for slots with no relay device, or null.</param>
        /// <param name="readOnly">Show the relays but pass no command on.</param>
        public CPLLCSDKPairedListRelays(ICPLLCOwner owner, SOLNOTECBaseDevice device, string item, int count, bool hasWebInterface, string[] slotNames, bool readOnly)
        {
            this.owner = owner;
            this.slotNames = slotNames;
            this.readOnly = readOnly;
            Device = device;
            Item = item;
            WebPage = hasWebInterface ? $"http://{device.Address}/" : string.Empty;
            relays = new SOLNOTECRelayDevice[count];
            Names = new string[count];
            States = new bool[count];
            update();
        }

        public SOLNOTECBaseDevice Device { get; }
        public string Item { get; }
        public string WebPage { get; }
        public DeviceUxCategory Category { get; internal set; }
        public IReadOnlyList<SOLNOTECRelayDevice> Relays => relays;

        /// <summary>Each slot's name as last shown.</summary>
        public string[] Names { get; }
        /// <summary>Each slot's on state as last shown.</summary>
        public bool[] States { get; }

        public void setRelay(int slot, SOLNOTECRelayDevice relay)
        {
            if (slot < 0 || slot >= relays.Length) { return; }
            relays[slot] = relay;
        }

        public bool holds(SOLNOTECBaseDevice device) => device == Device || Array.IndexOf(relays, device) >= 0;

        public void on(int slot) => command(slot, x => x.setClose());
        public void off(int slot) => command(slot, x => x.setOpen());
        public void toggle(int slot) => command(slot, x => x.setToggle());
        public void cycle(int slot, int seconds) => command(slot, x => x.setCycle(seconds));
        public void name(int slot, string name) => command(slot, x => x.setName(name));

        /// <summary>Shows each slot's relay as it is now.</summary>
        public void update()
        {
            lock (relays)
            {
                for (int i = 0; i < relays.Length; i++)
                {
                    Names[i] = relays[i]?.Name ?? (slotNames != null && i < slotNames.Length ? slotNames[i] : $"{Item} {i + 1}");
                    States[i] = relays[i]?.isOn ?? false;
                }
            }
        }

        private void command(int slot, Action<SOLNOTECRelayDevice> action)
        {
            SOLNOTECRelayDevice relay = slot >= 0 && slot < relays.Length ? relays[slot] : null;
            if (relay == null || readOnly) { return; }
            try { action(relay); }
            catch (Exception e) { owner.onException($"{Device.ID} {Item} {slot + 1}", e); }
        }
    }
}
