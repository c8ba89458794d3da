/*
 * Reads the control system version once through the console command "version" and caches it. Both
 * public methods take the lock and call updateHomeVersion, which returns at once after a success.
 * After three failed attempts, it retries at most once per 60000 milliseconds of
 * Environment.TickCount.
 */
using Crestron.SimplSharp;
using System;
using System.Text.RegularExpressions;
namespace SOLNOTEC.License
{
	public static class SOLNOTECHomeVersion
	{
		public static Action<string> onConsole;

		public static Action<string, Exception> onException;

		private static int major;

		private static int minor;

		private static int attempts;

		private static int lastAttemptTick;

		private static readonly object lockObject = new object();

		/// <summary>
		/// Empty means unknown; atLeast then returns its unknown argument.
		/// </summary>
		private static string homeVersion = string.Empty;

		public static string version()
		{
			onConsole?.Invoke("SOLNOTECHomeVersion:version");
			lock (lockObject)
			{
				updateHomeVersion();
				return homeVersion;
			}
		}

		/// <summary>
		/// Example: a home version of 2.7 gives true for (2, 5) and for (2, 7), and false for (3,
		/// 0).
		/// </summary>
		public static bool atLeast(int major, int minor, bool unknown = false)
		{
			onConsole?.Invoke($"SOLNOTECHomeVersion:atLeast {major}.{minor}");
			lock (lockObject)
			{
				updateHomeVersion();
				if (homeVersion == string.Empty)
				{
					return unknown;
				}
				return SOLNOTECHomeVersion.major > major || (SOLNOTECHomeVersion.major == major && SOLNOTECHomeVersion.minor >= minor);
			}
		}

		private static void updateHomeVersion()
		{
			// attempts is never reset, so every failure after the third waits for the interval.
			if (homeVersion != string.Empty || (attempts >= 3 && Environment.TickCount - lastAttemptTick < 60000))
			{
				return;
			}
			attempts++;
			lastAttemptTick = Environment.TickCount;
			onConsole?.Invoke($"SOLNOTECHomeVersion:updateHomeVersion attempt {attempts}");
			try
			{
				string response = string.Empty;
				bool ok = CrestronConsole.SendControlSystemCommand("version", ref response);
				Match match = FullVersion(response);
				onConsole?.Invoke($"SOLNOTECHomeVersion:updateHomeVersion OK = {ok}, Success = {match.Success}");
				if (match.Success)
				{
					// Group 1 is the whole dotted version, and groups 2 and 3 are major and minor;
					// "Firmware 2.7.1" gives "2.7.1", 2 and 7.
					SOLNOTECHomeVersion.major = int.Parse(match.Groups[2].Value);
					SOLNOTECHomeVersion.minor = int.Parse(match.Groups[3].Value);
					homeVersion = match.Groups[1].Value;
				}
			}
			catch (Exception e)
			{
				onException?.Invoke("SOLNOTECHomeVersion:updateHomeVersion", e);
			}
		}

		private static Match FullVersion(string response)
		{
			onConsole?.Invoke("SOLNOTECHomeVersion:FullVersion");
			// Stays Match.Empty, with Success false, when neither label is followed by a version.
			Match match = Match.Empty;
			foreach (string label in new string[] { "Firmware", "Software" })
			{
				// The lazy .*? takes the first dotted number after the label, and Firmware is
				// tried before Software.
				match = Regex.Match(response ?? string.Empty, Regex.Escape(label) + ".*?((\\d+)\\.(\\d+)(?:\\.(\\d+))?(?:\\.(\\d+))?)");
				if (match.Success)
				{
					break;
				}
			}
			return match;
		}
	}
}
