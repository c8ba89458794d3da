/*
 * Decides whether a module is in debug mode by ORing the start flag, two file flags under
 * CRESTRON_LOGS and the optional alsoOn callback. One file flag is named after the assembly and
 * the other is the shared __DRIVER__ flag. Start creates the flags, and a poller only when alsoOn
 * is already set. Each change goes through replaceIsOn, which recomputes the value under a lock,
 * prints the transition, starts the logger when switching on and raises onChanged.
 */
using Crestron.SimplSharp;
using SOLNOTEC.Support;
using System;
using System.Reflection;
namespace SOLNOTEC.License
{
	public class SOLNOTECDebugSwitch : IDisposable
	{
		public Action<bool> onChanged;

		public Action<string, Exception> onException;

		public Action<string> onConsole;

		/// <summary>
		/// Must be assigned before Start; if it is null then, no polling is ever created.
		/// </summary>
		public Func<bool> alsoOn;

		private bool _isOn;

		private Assembly assembly;

		private string module;

		/// <summary>
		/// While this is true, replaceIsOn always computes on, so debug mode can never be switched
		/// off.
		/// </summary>
		private bool atStart;

		private SOLNOTECFileFlag fileFlag;

		private SOLNOTECFileFlag driverFlag;

		private SOLNOTECPolling polling;

		/// <summary>
		/// Last value returned by alsoOn, compared on each poll so that replaceIsOn runs only on a
		/// change.
		/// </summary>
		private bool syntheticOn;

		private bool disposed;

		private SOLNOTECLogger logger = new SOLNOTECLogger();

		private string _driverVersion = "UNKNOWN";

		private object lockObject = new object();

		public SOLNOTECLogger Logger => logger;

		public bool isOn => _isOn;

		private void setIsOn(bool on)
		{
			_isOn = on;
		}

		public string driverVersion => _driverVersion;

		private void setDriverVersion(string version)
		{
			_driverVersion = version;
		}

		/// <summary>
		/// The logger starts here only when atStart is set; the file flags wait for Start.
		/// </summary>
		public SOLNOTECDebugSwitch(Assembly assembly, string module, bool atStart)
		{
			this.assembly = assembly;
			this.module = module;
			this.atStart = atStart;
			setIsOn(atStart);
			if (isOn)
			{
				startLogger();
			}
		}

		public void Dispose()
		{
			onConsole?.Invoke("SOLNOTECDebugSwitch:Dispose");
			// Set first so that flag or polling callbacks arriving during teardown return early.
			disposed = true;
			polling?.Dispose();
			fileFlag?.Dispose();
			driverFlag?.Dispose();
			Logger?.Stop();
		}

		public void Start()
		{
			string name = assembly.GetName().Name;
			setDriverVersion(SOLNOTECLicenseFiles.driverVersion(assembly));
			if (driverVersion == string.Empty)
			{
				setDriverVersion("UNKNOWN");
			}
			onConsole?.Invoke("SOLNOTECDebugSwitch:Start " + name);
			if (atStart)
			{
				CrestronConsole.PrintLine(module + " (" + driverVersion + ") is in debug mode");
			}
			fileFlag = new SOLNOTECFileFlag("CRESTRON_LOGS", name);
			driverFlag = new SOLNOTECFileFlag("CRESTRON_LOGS", "__DRIVER__");
			foreach (SOLNOTECFileFlag flag in new SOLNOTECFileFlag[] { fileFlag, driverFlag })
			{
				flag.onException = updateException;
				flag.onChanged = flagChanged;
				flag.Start();
			}
			if (alsoOn == null)
			{
				return;
			}
			polling = new SOLNOTECPolling();
			polling.lowPriority = false;
			polling.onException = pollingException;
			polling.onTimedout = pollingTimedout;
			// Called once directly so alsoOn is sampled without waiting for the first poll.
			polling.Start(30);
			pollingTimedout();
		}

		private void pollingTimedout()
		{
			if (disposed)
			{
				return;
			}
			bool on = false;
			try
			{
				// A throwing alsoOn counts as off.
				on = alsoOn?.Invoke() ?? false;
			}
			catch (Exception e)
			{
				onException?.Invoke(TypeExtender.ll(2025381651u), e);
			}
			if (on != syntheticOn)
			{
				syntheticOn = on;
				replaceIsOn();
			}
		}

		public void Log(string message)
		{
			Logger.Log(message);
		}

		private void replaceIsOn()
		{
			onConsole?.Invoke("SOLNOTECDebugSwitch:replaceIsOn");
			if (disposed)
			{
				return;
			}
			bool on;
			lock (lockObject)
			{
				// Example: with atStart false, the assembly flag set and alsoOn false, on is true.
				on = atStart || syntheticOn || (fileFlag?.isSet ?? false) || (driverFlag?.isSet ?? false);
				if (on == isOn)
				{
					return;
				}
				CrestronConsole.PrintLine(module + " (" + driverVersion + ") " + (on ? "now in debug mode" : "no longer in debug mode"));
				setIsOn(on);
				if (on)
				{
					startLogger();
				}
			}
			// Raised outside the lock so that handlers can call back into this object.
			onChanged?.Invoke(on);
		}

		private void startLogger()
		{
			Logger.Start();
			// A displayMessage the caller already set is kept.
			if (Logger.displayMessage == null)
			{
				Logger.displayMessage = displayMessage;
			}
		}

		private void updateException(string message, Exception e)
		{
			onException?.Invoke(message, e);
		}

		private void flagChanged(bool isSet)
		{
			replaceIsOn();
		}

		private void pollingException(string message, Exception e)
		{
			onException?.Invoke(message, e);
		}

		private void displayMessage(string message)
		{
			CrestronConsole.PrintLine(module + " (" + message);
		}
	}
}
