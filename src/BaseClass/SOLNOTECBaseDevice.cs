using System;

namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// What every device of a driver holds: its identity, its availability and how it is polled.
    /// </summary>
    public class SOLNOTECBaseDevice
    {
        public string ID { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string URL { get; set; } = string.Empty;
        public string Address { get; set; } = string.Empty;
        public string Manufacturer { get; set; } = string.Empty;
        public string Model { get; set; } = string.Empty;

        public bool isInitialized { get; set; }

        /// <summary>A device counts as reachable until its manager says otherwise.</summary>
        public bool isAvailable { get; set; } = true;

        public Action<string> onConsole;

        /// <summary>When set, the owner calls pollingUpdate every pollingSeconds.</summary>
        public bool hasPolling { get; set; }
        public int pollingSeconds { get; set; }
        public int pollingMax { get; set; }
        public bool hasTransition { get; set; }

        /// <summary>Called on each poll; a device with polling reads its state here.</summary>
        public virtual void pollingUpdate()
        {

        }
    }

    /// <summary>
    /// A device that moves between open and closed.
    /// </summary>
    public class SOLNOTECBaseDeviceOpenCloseStop : SOLNOTECBaseDevice
    {
        public SOLNOTECMoveState state { get; set; } = SOLNOTECMoveState.Stop;
    }

    /// <summary>
    /// One relay: closed is on. The controller's relay commands reach the overrides.
    /// </summary>
    public class SOLNOTECRelayDevice : SOLNOTECBaseDeviceOpenCloseStop
    {
        public int Number { get; set; }
        public bool isOn { get; set; }

        /// <summary>
        /// turn relay off
        /// </summary>
        public virtual void setOpen()
        {

        }

        /// <summary>
        /// turn relay on
        /// </summary>
        public virtual void setClose()
        {

        }

        /// <summary>
        /// turn relay to the other state
        /// </summary>
        public virtual void setToggle()
        {

        }

        /// <summary>
        /// turn relay off, then on again after seconds
        /// </summary>
        public virtual void setCycle(int seconds)
        {

        }

        /// <summary>
        /// rename what the relay switches
        /// </summary>
        public virtual void setName(string name)
        {

        }
    }

    /// <summary>
    /// A device that reads temperature and humidity.
    /// </summary>
    public class SOLNOTECSensorDevice : SOLNOTECBaseDevice
    {
        public bool hasTemperature { get; set; }
        public double temperature { get; set; }
        public bool hasHumidity { get; set; }
        public double humidity { get; set; }
    }

    /// <summary>
    /// A device whose controls are a list of buttons.
    /// </summary>
    public class SOLNOTECListButtonsDevice : SOLNOTECBaseDevice
    {

    }

    /// <summary>
    /// The scale a level, position or sublight is shown on.
    /// </summary>
    public class SOLNOTECScale
    {

    }

    public enum SOLNOTECSwitchCat
    {
        Relay,
        Dimmer
    }

    public enum SOLNOTECMoveState
    {
        Open,
        Close,
        Stop
    }

    public enum SOLNOTECWeatherSensorKind
    {
        Temperature,
        Humidity,
        Leak
    }
}
