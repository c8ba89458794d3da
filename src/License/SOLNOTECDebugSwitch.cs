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

		public Func<bool> alsoOn;

		private bool status;

		private Assembly assembly;

		private string module;

		private bool atStart;

		private SOLNOTECFileFlag fileFlag;

		private SOLNOTECFileFlag driverFlag;

		private SOLNOTECPolling polling;

		private bool syntheticOn;

		private bool disposed;

		private SOLNOTECLogger logger = new SOLNOTECLogger();

		private string _driverVersion = "UNKNOWN";

		private object lockObject = new object();

		public SOLNOTECLogger Logger => logger;

		public bool isOn => status;

		private void setIsOn(bool b)
		{
			status = b;
		}

		public string driverVersion => _driverVersion;

		private void setDriverVersion(string b)
		{
			_driverVersion = b;
		}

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
			disposed = true;
			polling?.Dispose();
			fileFlag?.Dispose();
			driverFlag?.Dispose();
			Logger?.Stop();
		}

		public void Start()
		{
			string text = assembly.GetName().Name;
			setDriverVersion(SOLNOTECLicenseFiles.driverVersion(assembly));
			if (driverVersion == string.Empty)
			{
				setDriverVersion("UNKNOWN");
			}
			onConsole?.Invoke("SOLNOTECDebugSwitch:Start " + text);
			if (atStart)
			{
				CrestronConsole.PrintLine(module + " (" + driverVersion + ") is in debug mode");
			}
			fileFlag = new SOLNOTECFileFlag("CRESTRON_LOGS", text);
			driverFlag = new SOLNOTECFileFlag("CRESTRON_LOGS", "__DRIVER__");
			SOLNOTECFileFlag[] array = new SOLNOTECFileFlag[2] { fileFlag, driverFlag };
			foreach (SOLNOTECFileFlag obj in array)
			{
				obj.onException = updateException;
				obj.onChanged = replaceIsOn;
				obj.Start();
			}
			if (alsoOn == null)
			{
				return;
			}
			polling = new SOLNOTECPolling();
			polling.lowPriority = false;
			polling.onException = replaceIsOn;
			polling.onTimedout = pollingTimedout;
			polling.Start(30);
			pollingTimedout();
		}

		private void pollingTimedout()
		{
			if (disposed)
			{
				return;
			}
			bool flag = false;
			try
			{
				flag = alsoOn?.Invoke() ?? false;
			}
			catch (Exception e)
			{
				onException?.Invoke(TypeExtender.ll(2025381651u), e);
			}
			if (flag != syntheticOn)
			{
				syntheticOn = flag;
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
			bool flag;
			lock (lockObject)
			{
				flag = (atStart || syntheticOn || (fileFlag?.isSet ?? false) || (driverFlag?.isSet ?? false));
				if (flag == isOn)
				{
					return;
				}
				CrestronConsole.PrintLine(module + " (" + driverVersion + ") " + (flag ? "now in debug mode" : "no longer in debug mode"));
				setIsOn(flag);
				if (flag)
				{
					startLogger();
				}
			}
			this.onChanged?.Invoke(flag);
		}

		private void startLogger()
		{
			Logger.Start();
			if (Logger.displayMessage == null)
			{
				Logger.displayMessage = replaceIsOn;
			}
		}

		private void updateException(string message, Exception e)
		{
			onException?.Invoke(message, e);
		}

		private void replaceIsOn(bool b)
		{
			replaceIsOn();
		}

		private void replaceIsOn(string message, Exception e)
		{
			onException?.Invoke(message, e);
		}

		private void replaceIsOn(string message)
		{
			CrestronConsole.PrintLine(module + " (" + message);
		}
	}
}
