using System.Collections.Generic;
using System.Linq;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;

namespace SOLNOTEC.Devices
{

    /// <summary>
    /// individual network switch port defined as relay device
    /// </summary>
    public class AraknisPort : SOLNOTECRelayDevice
    {
        #region SOLNOTECAraknis Switch
        private SOLNOTECAraknis _switch;
        /// <summary>
        /// reference to the parent SOLNOTECAraknis device
        /// </summary>
        public SOLNOTECAraknis Switch
        {
            get { return _switch; }
        }

        void setSwitch(SOLNOTECAraknis value)
        {
            _switch = value;
        }
        #endregion

        #region bool isCycling
        /// <summary>
        /// Set while a power cycle is pending. UpdateStatus leaves isOn and state alone while it is
        /// true.
        /// </summary>
        private bool _cycling = false;

        public bool isCycling
        {
            get { return _cycling; }
            
        }
        void setCycling(bool value)
        {
            _cycling = value;
        }
        #endregion

        /// <summary>
        /// Holds the pending cycle timer so setStop can dispose it. It is null when no cycle is
        /// pending.
        /// </summary>
        private SOLNOTECTimer _cycleTimer;

        /// <summary>
        /// instantiate new port reference
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="number"></param>
        /// <param name="name"></param>
        /// <param name="on"></param>
        internal AraknisPort(SOLNOTECAraknis parent, int number, string name, bool on)
        {
            setSwitch(parent);

            Number = number;
            // The ID is built from the port number alone, so it is unique within one switch but
            // repeats across switches.
            ID = $@"AraknisSwitchPort{number}";
            Name = name;

            Address = parent.Address;

            Manufacturer = "Araknis";
            Model = parent.Model;

            hasTransition = false;
            hasPolling = true;
            pollingSeconds = 60;
            pollingMax = 600;

            isInitialized = true;

            // Sets the initial local state without sending any command to the switch.
            setOpenClose(on);
        }

        /// <summary>
        /// called internally from switch device to update information on each switch
        /// </summary>
        /// <param name="name"></param>
        /// <param name="on"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        internal bool UpdateStatus(string name, bool on, string model)
        {
            onConsole?.Invoke($"Port[{Number}].UpdateStatus ({name}, {on})");

            // The change result is computed before the old values are overwritten. The isOn
            // comparison still counts during a cycle, even though on is then not applied.
            bool result = Name != name ||
                isOn != on ||
                Model != model ||
                Address != Switch.Address;

            Name = name;
            Model = model;
            Address = Switch.Address;

            // During a cycle the switch may still report the pre-cycle state, and applying it
            // would undo the off phase locally.
            if (!isCycling)
                setOpenClose(on);

            return result;
        }

        internal void setOpenClose(bool value)
        {
            onConsole?.Invoke($"Port[{Number}].setOpenClose({value})");

            isOn = value;
            // A closed relay means the port is on: true maps to Close and false to Open.
            state = value ? SOLNOTECMoveState.Close : SOLNOTECMoveState.Open;
        }

        /// <summary>
        /// displayable form for port status log
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return $@"Port[{Number}] ""{Name}"" {(isOn ? "CLOSED" : "OPEN")} {(isAvailable ? "" : @"(offline)")}";
        }

        /// <summary>
        /// Port level update to either keep relay alive or update status
        /// </summary>
        public override void pollingUpdate()
        {
            onConsole?.Invoke($"Port[{Number}].pollingUpdate()");

            // A poll on any port refreshes the whole switch, which updates every port at once.
            Switch.Refresh();
        }

        /// <summary>
        /// turn on relay switch
        /// </summary>
        public override void setClose()
        {
            onConsole?.Invoke($"Port[{Number}].on()");

            // Cancelling first stops a pending cycle timer from later reversing this explicit
            // command.
            setStop();
            Switch.togglePort(this, true);
        }

        /// <summary>
        /// turn off relay switch
        /// </summary>
        public override void setOpen()
        {
            onConsole?.Invoke($"Port[{Number}].off()");

            setStop();
            Switch.togglePort(this, false);
        }

        /// <summary>
        /// toggle switch state. used for non-feedback sinks
        /// </summary>
        public override void setToggle()
        {
            onConsole?.Invoke($"Port[{Number}].toggle()");

            // The choice comes from the locally held isOn, so a stale value resends the same state
            // instead of flipping it.
            if (isOn)
                setOpen();
            else
                setClose();
        }

        /// <summary>
        /// cycle port state then return the opposite direction after {seconds} 
        /// </summary>
        /// <param name="seconds"></param>

        public override void setCycle(int seconds)
        {
            onConsole?.Invoke($"Port[{Number}].cycle({seconds})");

            setStop();

            setCycling(true);
            // A cycle always starts by switching the port off and ends by switching it on,
            // whatever its current state.
            Switch.togglePort(this, false);

            // Durations below 1 second, including 0 and negatives, become 1 second.
            _cycleTimer = new SOLNOTECTimer(CBcycle, seconds < 1 ? 1.0 : seconds, false, false);
        }

        /// <summary>
        /// open edit mode and update name of switched device
        /// </summary>
        /// <param name="name"></param>

        public override void setName(string name)
        {
            onConsole?.Invoke($"Port[{Number}].setName({name})");

            Switch.renamePort(this, name);
        }

        #region Cycling Support
        /// <summary>
        /// called after cylce timer expires to turn switch back on
        /// </summary>
        private void CBcycle()
        {
            onConsole?.Invoke($"Port[{Number}].CBCycle()");

            // setStop clears isCycling before the on command, so the next status update is applied
            // again.
            setStop();
            Switch.togglePort(this, true);
        }

        /// <summary>
        /// cancel current cycle and restore local settings to switch
        /// </summary>
        internal void setStop()
        {
            onConsole?.Invoke($"Port[{Number}].setStop()");

            _cycleTimer?.Dispose();
            _cycleTimer = null;
            setCycling(false);
        }
        #endregion
    }

    /// <summary>
    /// Baseclass of the device.
    /// </summary>
    public class AraknisSwitch : SOLNOTECBaseDevice
    {
        #region SOLNOTECAraknis Switch
        private SOLNOTECAraknis _switch;
        /// <summary>
        /// reference to the parent SOLNOTECAraknis device
        /// </summary>
        public SOLNOTECAraknis Switch
        {
            get { return _switch; }
        }

        void setSwitch(SOLNOTECAraknis value)
        {
            _switch = value;
        }
        #endregion

        /// <summary>
        /// instantiate new Switch
        /// </summary>
        /// <param name="parent"></param>
        internal AraknisSwitch(SOLNOTECAraknis parent)
        {
            setSwitch(parent);

            ID = @"Switch" + System.Text.RegularExpressions.Regex.Replace(
                                        parent.Address,
                                        @"[\.-]{1}",
                                        @"_");
            // Falls back to the address when the model is null or empty.
            Name = string.IsNullOrEmpty(parent.Model)
                ? @"Switch @ " + parent.Address
                : parent.Model;

            Address = parent.Address;

            Manufacturer = "Araknis";
            Model = parent.Model;

            isInitialized = true;
        }

        /// <summary>
        /// returns the list of ports on the switch
        /// </summary>
        public List<AraknisPort> Ports
        {
            get
            {
                return Switch.Ports;
            }
        }

        /// <summary>
        /// port count of the device
        /// </summary>
        public int PortCount
        {
            get
            {
                // This guard is needed because Max throws on an empty sequence.
                if (Ports.Count() == 0)
                    return 0;

                // Returns the highest port number, not the number of ports: a switch with ports 1,
                // 2 and 5 reports 5.
                return Ports.Max(p => p.Number);
            }
        }

        /// <summary>
        /// formatted string of array contents
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return $@"Switch ""{Name}"" IP:{Address}, Ports:{PortCount} {(isAvailable ? "" : @"(offline)")}";
        }

        /// <summary>
        /// refresh the switch status
        /// </summary>
        public override void pollingUpdate()
        {
            onConsole?.Invoke("AraknisSwitch.pollingUpdate()" + Address);
            Switch.Refresh();
        }
    }
}
