using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.SimplSharp;
using SOLNOTEC.BaseClass;
using SOLNOTEC.License;
using SOLNOTEC.SDK.Definitions;
using SOLNOTEC.Support;

namespace SOLNOTEC.SDK.Platform
{
    /// <summary>
    /// Base of a driver the controller loads: its configuration step and the errors it gives back,
    /// its paired devices and their polling, link retries, and console output while debug is on.
    /// </summary>
    public abstract class CPLLCSDKPlatform : ICPLLCOwner, IDisposable
    {
        protected static readonly string _driverName = typeof(CPLLCSDKPlatform).Assembly.GetName().Name;

        /// <summary>The step with the device's name and credentials.</summary>
        public const string DNC = "DNC";
        /// <summary>The step back to the controller's home page.</summary>
        public const string GoHome = "GoHome";

        public const string USERNAME_LABEL = "Username";
        public const string USERNAME_HINT = "The name the switches log in with";
        public const string USERNAME_ASTERISK = "*";
        public const string PASSWORD_LABEL = "Password";
        public const string PASSWORD_HINT = "The switches' login password";
        public const string PASSWORD_ASTERISK = "*";
        public const string IP_ADDRESS_LABEL = "IP Address";
        public const string IP_ADDRESS_HINT = "Switch addresses, separated by commas; others are found on the network";
        public const string IP_ADDRESS_ASTERISK = "";
        public const string INVALIDLOGIN = "Invalid username or password";
        public const string REQUIRED = "Required";

        public Action<string> onConsole;

        /// <summary>The errors of the step being applied, by item id ("" for the step as a whole).</summary>
        protected readonly Dictionary<string, string> errors = new Dictionary<string, string>();

        private readonly CPLLCSDKDefinitionBody definitionBody;
        private readonly SOLNOTECBaseDevice info;
        private readonly string name;
        private readonly SOLNOTECDebugSwitch debug;
        private readonly List<CPLLCSDKPairedListRelays> paired = new List<CPLLCSDKPairedListRelays>();
        private readonly List<SOLNOTECPolling> pollers = new List<SOLNOTECPolling>();
        private readonly object retryLock = new object();
        private SOLNOTECTimer retry;
        private volatile bool disposed;

        protected CPLLCSDKPlatform(DriverControllerCreationArgs args, DriverImplementationResources resources, SOLNOTECBaseDevice info, string name, string dllc)
        {
            this.info = info;
            this.name = name;
            DLLC = dllc;
            definitionBody = new CPLLCSDKDefinitionBody(args);
            debug = new SOLNOTECDebugSwitch(GetType().Assembly, name, false)
            {
                onException = onException,
                onChanged = x => handleDebug(),
            };
            debug.Start();
            handleDebug();
        }

        public string DLLC { get; }

        public DataDrivenConfigurationController ConfigurationController { get; protected set; }

        public CPLLCIO Transport { get; private set; }

        /// <summary>Seconds before linkAgain's retry.</summary>
        public double linkRetrySeconds { get; set; } = 30;

        /// <summary>The devices registered with the controller.</summary>
        public IReadOnlyList<CPLLCSDKPairedListRelays> PairedDevices
        {
            get { lock (paired) { return paired.ToList(); } }
        }

        public CPLLCSDKDefinitionBody getDefinitionBody() => definitionBody;

        public void toConsole(string message) => CrestronConsole.PrintLine($"{name}: {message}");

        public void onException(string message, Exception e) => toConsole($"{message} {e.GetType().Name}: {e.Message}");

        /// <summary>Shows the error and keeps it for the step being applied.</summary>
        public void onError(string message)
        {
            toConsole(message);
            lock (errors) { errors[string.Empty] = message; }
        }

        /// <summary>A link pass is over: every paired device shows its relays as they are.</summary>
        public void onEnd()
        {
            onConsole?.Invoke(nameof(onEnd));
            foreach (CPLLCSDKPairedListRelays device in PairedDevices) { device.update(); }
        }

        /// <summary>A device changed: the paired devices that hold it show it.</summary>
        public void onUpdate(SOLNOTECBaseDevice device)
        {
            foreach (CPLLCSDKPairedListRelays pairedDevice in PairedDevices.Where(x => x.holds(device))) { pairedDevice.update(); }
        }

        protected void setTransportImplementation(CPLLCIO io) => Transport = io;

        /// <summary>This driver has no serial port of the controller's.</summary>
        protected bool getSerial() => false;

        /// <summary>This driver makes its own network connections.</summary>
        protected bool getEthernet() => true;

        protected bool hasWebInterface() => !string.IsNullOrEmpty(info.URL);

        /// <summary>Keeps the step's values and marks the empty items its rules require.</summary>
        protected virtual ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            lock (errors)
            {
                errors.Clear();
                definitionBody.setValues(values);
                foreach (string label in definitionBody.emptyRequired(stepId)) { errors[label] = REQUIRED; }
            }
            return handleApplyConfigurationItemsReturn();
        }

        /// <summary>The step's errors for the controller, or null when there are none.</summary>
        protected ConfigurationItemErrors handleApplyConfigurationItemsReturn()
        {
            lock (errors)
            {
                foreach (KeyValuePair<string, string> error in errors) { onConsole?.Invoke($"{error.Key}: {error.Value}"); }
                return errors.Count == 0 ? null : new ConfigurationItemErrors(errors);
            }
        }

        /// <summary>The link is settled: no retry is pending.</summary>
        protected void linkDone()
        {
            lock (retryLock)
            {
                retry?.Dispose();
                retry = null;
            }
        }

        /// <summary>Tries the link again after linkRetrySeconds.</summary>
        protected void linkAgain(Action again)
        {
            lock (retryLock)
            {
                retry?.Dispose();
                retry = disposed ? null : new SOLNOTECTimer(again, linkRetrySeconds, false, false);
            }
        }

        /// <summary>True for a device that is not to be paired: one already paired under its ID.</summary>
        protected bool filterPairedDevice(SOLNOTECBaseDevice device) => PairedDevices.Any(x => x.Device.ID == device.ID);

        /// <summary>Registers a paired device with the controller and polls each of its devices that polls.</summary>
        protected void establishPairedDevice(CPLLCSDKPairedListRelays controller, SOLNOTECBaseDevice device, DeviceUxCategory category)
        {
            onConsole?.Invoke($"{device.ID} {category}");
            controller.Category = category;
            lock (paired)
            {
                if (disposed) { return; }
                paired.Add(controller);
                foreach (SOLNOTECBaseDevice polled in controller.Relays.Prepend(device).Where(x => x != null && x.hasPolling))
                {
                    SOLNOTECPolling polling = new SOLNOTECPolling { onException = onException, onTimedout = polled.pollingUpdate };
                    polling.Start(polled.pollingSeconds);
                    pollers.Add(polling);
                }
            }
            controller.update();
        }

        /// <summary>Console output is on while debug is.</summary>
        protected virtual void handleDebug()
        {
            onConsole = debug.isOn ? toConsole : null;
        }

        public virtual void Dispose()
        {
            disposed = true;
            linkDone();
            lock (paired)
            {
                foreach (SOLNOTECPolling polling in pollers) { polling.Dispose(); }
                pollers.Clear();
            }
            debug.Dispose();
        }
    }
}
