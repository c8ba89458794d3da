/*
 * Connects a controller to a set of network switches and exposes each discovered switch as a
 * paired device whose ports act as relays. The constructor builds the configuration form
 * (username, password and IP address fields) and routes the switch collection's callbacks into
 * this class. When configuration is applied, testConnection joins the entered values into one
 * string, skips them if they match the last accepted set, checks the login, and on success queues
 * connect on the thread pool. connect links the switches under infoLock, retries through linkAgain
 * on failure, and gives up if the object is disposed or newer connection details were accepted
 * meanwhile.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Devices;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.SDK.Definitions;
using SOLNOTEC.SDK.Platform;

namespace SOLNOTEC.SDK.Araknis.Platform
{
    public class Platform : CPLLCSDKPlatform
    {
        /// <summary>
        /// Static, so every instance shares it; it is passed to the base constructor, and its URL
        /// is added to the form.
        /// </summary>
        private static readonly SOLNOTECBaseDevice info = new SOLNOTECBaseDevice
        {
            Name = "SOLNOTEC SDK Router",
            URL = "https://www.driver-vendor.example",
        };

        /// <summary>
        /// infoLock keeps link attempts in connect from running at the same time; cachedLock guards
        /// currentInfo and cachedInfo.
        /// </summary>
        private readonly object infoLock = new object();
        private readonly object cachedLock = new object();

        private readonly SOLNOTECAraknisSwitches sw = new SOLNOTECAraknisSwitches();

        /// <summary>
        /// currentInfo holds the most recently accepted joined details; connect compares its own
        /// details against it to drop attempts that have gone stale.
        /// </summary>
        private string currentInfo;
        /// <summary>
        /// cachedInfo lets testConnection skip a repeat check of unchanged details; it is cleared
        /// on an invalid login so the same values are checked again.
        /// </summary>
        private string cachedInfo;
        /// <summary>
        /// Volatile so connect, running on pool threads, sees disposal set from another thread.
        /// </summary>
        private volatile bool isDisposed;

        public Platform(DriverControllerCreationArgs args, Crestron.DeviceDrivers.SDK.DriverImplementationResources resources)
            : base(args, resources, info, _driverName, Global.DLLC)
        {
            // Failures are reported through onException instead of being thrown, so construction
            // completes even if setup fails.
            try
            {
                createDeviceDefinition();

                createHandlers();
            }
            catch (Exception ex)
            {
                onException(DNC, ex);
            }
        }

        ///<inheritdoc/>
        public override void Dispose()
        {
            onConsole?.Invoke(DNC);

            // Set before sw is disposed so an in-flight connect can notice it; connect disposes sw
            // itself if disposal happened during Link.
            isDisposed = true;

            sw.Dispose();

            base.Dispose();
        }

        ///<inheritdoc/>
        protected override void handleDebug()
        {
            onConsole?.Invoke(DNC);

            base.handleDebug();

            // Pushes the current console delegate down to the collection, each switch and each
            // port; the ToArray calls iterate over snapshots of the lists.
            sw.onConsole = onConsole;
            try
            {
                AraknisSwitch[] switches = sw.Switches.ToArray();

                foreach (AraknisSwitch s in switches)
                {
                    if (s == null) continue;
                    s.Switch.onConsole = onConsole;

                    foreach (AraknisPort p in s.Ports.ToArray())
                    {
                        p.onConsole = onConsole;
                    }
                }
            }
            catch (Exception ex)
            {
                onException(DNC, ex);
            }
        }

        /// <summary>
        /// Create the PhysicalDeviceDefinition and ConfigurationController
        /// </summary>
        private void createDeviceDefinition()
        {
            onConsole?.Invoke(DNC);

            // The transport is set before the form is built from the serial and Ethernet settings.
            setTransportImplementation(new CPLLCIO(getSerial(), getEthernet()));

            if (hasWebInterface())
            {
                // Console output from the form is enabled only when a web interface is present.
                getDefinitionBody().onConsole = toConsole;
            }
            getDefinitionBody().onException = onException;

            getDefinitionBody().addStep(DNC);

            getDefinitionBody().addLM(info.URL);

            getDefinitionBody().addString(USERNAME_LABEL, USERNAME_HINT, USERNAME_ASTERISK, Global.DLLC, false, false);

            getDefinitionBody().addString(PASSWORD_LABEL, PASSWORD_HINT, PASSWORD_ASTERISK, String.Empty, false, true);

            getDefinitionBody().errorsOn("End", new string[] { USERNAME_LABEL, PASSWORD_LABEL });

            getDefinitionBody().addString(IP_ADDRESS_LABEL, IP_ADDRESS_HINT, IP_ADDRESS_ASTERISK, String.Empty, false, false);



            // Adds the transport's items after the fields added above.
            CPLLCIO.fillIn(getDefinitionBody().Args.Definition.Items);

            // Only the apply delegate is supplied; the other two delegates are left null.
            ConfigurationController = new DelegateDataDrivenConfigurationController(getDefinitionBody().Args,
                ApplyConfigurationItems,
                null,
                null
            );

            getDefinitionBody().ConfigurationController = ConfigurationController;
        }

        /// <summary>
        /// Create and initialize the handlers for CPLLCSDK functionality
        /// </summary>
        private void createHandlers()
        {
            onConsole?.Invoke(DNC);

            sw.onConsole = onConsole;
            sw.onException = onException;
            sw.onError = onError;
            sw.onInvalidLogin = invalidUsernamePassword;

            // Discovered and updated switches reach createNewDevice and updateDevice through these
            // callbacks.
            sw.onAdd = createNewDevice;
            sw.onUpdate = updateDevice;
        }

        ///<inheritdoc/>
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole?.Invoke($"{_driverName} {action} {stepId}");
            try
            {
                // The GoHome step is acknowledged with no errors and skips base processing and the
                // connection test.
                if (stepId == GoHome)
                {
                    return null;
                }

                 base.ApplyConfigurationItems(action, stepId, values);

                // The connection is tested only on Setup, or on UpdateInstance of this driver's
                // own step, and only when base processing recorded no errors.
                if (((action == DataDrivenConfigurationController.ApplyConfigurationAction.Setup) || ((action == DataDrivenConfigurationController.ApplyConfigurationAction.UpdateInstance) && (stepId == DNC))) && (errors.Count == 0))
                {
                    testConnection();
                }
            }
            catch (Exception ex)
            {
                onException(DNC, ex);
            }
            return handleApplyConfigurationItemsReturn();
        }

        /// <summary>
        /// Determines if the driver's IP, Password, or Username has changed
        /// </summary>
        private void testConnection()
        {
            onConsole?.Invoke(DNC);
            string username = getDefinitionBody().getString(USERNAME_LABEL) ?? string.Empty;

            string password = getDefinitionBody().getString(PASSWORD_LABEL) ?? string.Empty;

            string hostname = getDefinitionBody().getString(IP_ADDRESS_LABEL) ?? string.Empty;

            string tempInfo = username + "," + password + "," + hostname;

            lock (cachedLock)
            {
                if (tempInfo == cachedInfo)
                {
                    return;
                }
            }
            // checkLogin returns a nullable result; only an explicit false counts as bad
            // credentials, so a null result takes the success branch.
            bool? result = sw.checkLogin(username, password, parseIPAddress(hostname));
            onConsole?.Invoke($"{_driverName} {username} {hostname} {result}");
            if (result == false)
            {
                linkDone();
                invalidUsernamePassword();
            }
            else
            {
                lock (cachedLock)
                {
                    // currentInfo is updated before connect is queued, so the check inside connect
                    // accepts this attempt.
                    currentInfo = tempInfo;
                    cachedInfo = tempInfo;
                }

                linkDone();                    

                // Linking runs on a pool thread so applying configuration returns without waiting
                // for it.
                ThreadPool.QueueUserWorkItem(delegate
                {
                    connect(username, password, hostname);
                });
            }
        }

        /// <summary>
        /// Splits a list of IP addresses
        /// </summary>
        /// <returns>An array of ip address, type string</returns>
        private static string[] parseIPAddress(string ip)
        {
            ip = ip ?? "";
            return ip.Split(new Char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Invoked from testConnection when username or password are not validated
        /// </summary>
        private void invalidUsernamePassword()
        {
            onConsole?.Invoke(DNC);
            lock (cachedLock)
            {
                cachedInfo = null;
            }
            onError(INVALIDLOGIN);
        }

        /// <summary>
        /// Attempts to log in to the switch if connection properties have been
        /// changed. If connection properties have not been changed this returns
        /// without making any attempt to establish a connection.
        /// </summary>
        private void connect(string username, string password, string hostname)
        {
            onConsole?.Invoke(DNC + " (" + username + ", " + hostname + ")");

            try
            {           
                // Checked again inside the lock, because disposal may happen while waiting for
                // infoLock.
                if (isDisposed) { return; }

                string tempInfo = username + "," + password + "," + hostname;
                bool result = false;

                lock (infoLock)
                {
                    if (isDisposed) { return; }
                    lock (cachedLock)
                    {
                        // If newer details were accepted while this attempt was queued, it does
                        // nothing.
                        if (currentInfo != tempInfo) { return; }
                    }
                    result = sw.Link(username, password, parseIPAddress(hostname));
                }

                if (isDisposed)  //this must be done outside the lock above lest we deadlock
                {
                    sw.Dispose();
                    return;
                }

                // onEnd is called whenever Link has run and the object is not disposed, before the
                // stale check below.
                onEnd();


                lock (cachedLock)
                {
                    // The details may have changed while Link was running; in that case this
                    // result is discarded.
                    if (currentInfo != tempInfo) { return; }
                }

                if (result)
                {
                    linkDone();
                }
                else
                {
                    // Retries with the same arguments; each retry checks currentInfo again, so
                    // retries stop once different details are accepted.
                    linkAgain(delegate
                    {
                        connect(username, password, hostname);
                    });
                }
            }
            catch (Exception ex)
            {
                onException(DNC, ex);
            }
        }

        /// <summary>
        /// Creates a paired device for a newly found switch
        /// </summary>
        private void createNewDevice(SOLNOTECBaseDevice pd)
        {
            onConsole?.Invoke(DNC + " " + pd.ID + "," + pd.Name);

            try
            {
                // Devices that are not switches, and those filterPairedDevice rejects, are
                // ignored.
                if (!(pd is AraknisSwitch device) || filterPairedDevice(pd)) return;
                // The relay count is at least one even when a switch reports zero ports.
                CPLLCSDKPairedListRelays relaysDeviceController = new CPLLCSDKPairedListRelays(this, device, DLLC, Math.Max(1, device.PortCount), hasWebInterface(), null, false);

                foreach (AraknisPort outlet in device.Ports)
                {
                    outlet.onConsole = onConsole;
                    // Port numbers are one-based, so port 1 goes to relay index 0.
                    relaysDeviceController.setRelay(outlet.Number - 1, outlet);
                }

                // The switch is registered as a paired device in the power controller category.
                establishPairedDevice(relaysDeviceController, pd, DeviceUxCategory.PowerController);
            }
            catch (Exception ex)
            {
                onException(DNC, ex);
            }
        }

        /// <summary>
        /// Handles switch object updates
        /// </summary>
        private void updateDevice(SOLNOTECBaseDevice pd)
        {
            onConsole?.Invoke(DNC + " " + pd.ID);

            try
            {
                // Updates are passed straight to the base onUpdate; exceptions are reported
                // instead of being passed back to the caller.
                onUpdate(pd);
            }
            catch (Exception ex)
            {
                onException(DNC, ex);
            }
        }
    }
}
