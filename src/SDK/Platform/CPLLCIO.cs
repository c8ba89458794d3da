using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel;

namespace SOLNOTEC.SDK.Platform
{
    /// <summary>
    /// The transports a driver talks through: a serial port of the controller's, its own network
    /// connections, or both.
    /// </summary>
    public class CPLLCIO
    {
        public CPLLCIO(bool serial, bool ethernet)
        {
            Serial = serial;
            Ethernet = ethernet;
        }

        public bool Serial { get; }
        public bool Ethernet { get; }

        /// <summary>Gives each item the step that comes before it in the definition.</summary>
        public static void fillIn(List<ConfigurationItem> items)
        {
            string step = string.Empty;
            foreach (ConfigurationItem item in items)
            {
                if (item.Kind == ConfigurationItemKind.Step) { step = item.Id; }
                item.StepId = step;
            }
        }
    }
}
