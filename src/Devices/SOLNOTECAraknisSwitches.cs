/*
 * Links network switches by taking addresses from a caller's list plus SSDP and SDDP discovery,
 * and keeps the linked ones in a list guarded by listLock. Link stores the credentials, gathers
 * the addresses and passes each distinct one to TryLinkSwitch. TryLinkSwitch either relinks an
 * existing entry or creates, tests and registers a new SOLNOTECAraknis device. While discovering,
 * ssdp and sddp put addresses that match the stricter pattern into strictAddresses. TryLinkSwitch
 * reads that set to choose which flag a rejected login raises, and Link resets those flags on each
 * call and builds its return value from them.
 */
using SOLNOTEC.BaseClass;
using SOLNOTEC.Networking;
using SOLNOTEC.Support;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
namespace SOLNOTEC.Devices
{
	public class SOLNOTECAraknisSwitches : SOLNOTECBaseActions
	{
		/// <summary>
		/// Result of TryLinkSwitch; Link acts only on NoSwitch, and only for addresses the caller
		/// listed.
		/// </summary>
		private enum SwitchOutcome
		{
			Active,
			LoginFailed,
			NoSwitch
		}

		/// <summary>
		/// Every access inside this class takes listLock; entries persist across Link calls and are
		/// never removed here.
		/// </summary>
		private List<AraknisSwitch> switches = new List<AraknisSwitch>();

		/// <summary>
		/// Set by the first rejected login in a Link pass, so a new device raises onInvalidLogin
		/// only once per pass.
		/// </summary>
		private bool gotInvalidLogin;

		/// <summary>
		/// Set when a rejected address was unlisted but marked strict by discovery; like
		/// gotNoSwitches, it lets Link return true with no switch linked.
		/// </summary>
		private bool gotInvalidIP;

		/// <summary>
		/// Set when a listed address rejected the login.
		/// </summary>
		private bool gotNoSwitches;

		/// <summary>
		/// Filled by ssdp and sddp and cleared at the start of each Link, so it only reflects the
		/// current pass.
		/// </summary>
		private HashSet<string> strictAddresses = new HashSet<string>();

		public List<AraknisSwitch> Switches => switches;

		public bool useSddp { get; set; } = true;


		public int sddpSeconds { get; set; } = 3;


		public bool useSsdp { get; set; } = true;


		public int ssdpSeconds { get; set; } = 3;


		public int descriptionSeconds { get; set; } = 2;


		/// <summary>
		/// Copied into each SOLNOTECAraknis when it is created, so a change affects only devices
		/// created afterwards.
		/// </summary>
		public int TelnetPort { get; set; } = 23;


		private readonly object listLock = new object();

		private string username = string.Empty;

		private string password = string.Empty;

		public SOLNOTECAraknisSwitches()
		{
		}

		/// <summary>
		/// Disposes each switch device under the lock but leaves the entries in the list.
		/// </summary>
		public override void Dispose()
		{
			onConsole?.Invoke(TypeExtender.ll(2025374602u));
			lock (listLock)
			{
				foreach (AraknisSwitch araknisSwitch in Switches)
				{
					araknisSwitch.Switch.Dispose();
				}
			}
		}

		/// <summary>
		/// Returns true at once for blank credentials, having raised only onInvalidLogin. Otherwise
		/// it returns false if any listed address had no switch, and true if a switch is linked or
		/// a rejected login set gotInvalidIP or gotNoSwitches. Any exception also gives false.
		/// </summary>
		public bool Link(string username, string password, IEnumerable<string> addresses = null)
		{
			onConsole?.Invoke(TypeExtender.ll(2025374325u) + username);
			try
			{
				// Only the username is trimmed; the password is kept exactly as given.
				this.username = username?.Trim() ?? string.Empty;
				this.password = password ?? string.Empty;
				gotInvalidLogin = false;
				gotInvalidIP = false;
				gotNoSwitches = false;
				strictAddresses.Clear();
				if (this.username == string.Empty || this.password == string.Empty)
				{
					onInvalidLogin?.Invoke();
					return true;
				}
				onBegin?.Invoke();
				// Null addresses give an empty list; entries are trimmed, blanks dropped and
				// duplicates removed.
				List<string> listed = (from x in addresses ?? Enumerable.Empty<string>()
									   select x?.Trim() ?? string.Empty into x
									   where x != string.Empty
									   select x).Distinct().ToList();
				List<string> discovered = new List<string>();
				if (useSsdp)
				{
					discovered.AddRange(ssdp());
				}
				if (useSddp)
				{
					discovered.AddRange(sddp());
				}
				bool listedWithoutSwitch = false;
				// Listed addresses come first, so an address that is both listed and discovered is
				// tried once, as listed.
				foreach (string address in listed.Concat(discovered).Distinct())
				{
					// A listed address that answers with no switch (for example one that does not
					// respond) makes Link return false even if others linked; LoginFailed does not
					// count here.
					if (TryLinkSwitch(address, listed.Contains(address)) == SwitchOutcome.NoSwitch && listed.Contains(address))
					{
						listedWithoutSwitch = true;
					}
				}
				int count;
				lock (listLock)
				{
					// The count includes switches kept from earlier Link calls.
					count = Switches.Count;
				}
				if (count == 0)
				{
					onError?.Invoke(TypeExtender.ll(2025374289u));
				}
				onEnd?.Invoke();
				// Example: one listed address rejects the login, so gotNoSwitches is true and the
				// count is 0; the result is true.
				return !listedWithoutSwitch && (gotInvalidIP || gotNoSwitches || count > 0);
			}
			catch (Exception e)
			{
				onException?.Invoke(TypeExtender.ll(2025374263u), e);
			}
			return false;
		}

		/// <summary>
		/// Returns the device check's answer for the first usable address. With no address it
		/// returns null if both credentials are filled and false otherwise; an exception also gives
		/// null.
		/// </summary>
		public bool? checkLogin(string username, string password, IEnumerable<string> addresses = null)
		{
			onConsole?.Invoke(TypeExtender.ll(2025374231u) + username);
			try
			{
				// The first non-blank caller address wins; otherwise the first linked switch's
				// address is used.
				string address = (addresses ?? Enumerable.Empty<string>()).Select((string x) => x?.Trim() ?? string.Empty).FirstOrDefault((string x) => x != string.Empty);
				if (address == null)
				{
					lock (listLock)
					{
						address = (from x in Switches
								   select x.Switch.Address?.Trim() ?? string.Empty).FirstOrDefault((string x) => x != string.Empty);
					}
				}
				if (address == null && !string.IsNullOrWhiteSpace(username) && !string.IsNullOrEmpty(password))
				{
					return null;
				}
				SOLNOTECAraknis checker = new SOLNOTECAraknis
				{
					onConsole = onConsole,
					onException = onException,
					TelnetPort = TelnetPort
				};
				if (address == null)
				{
					return false;
				}
				return checker.checkLogin(address, username, password);
			}
			catch (Exception e)
			{
				onException?.Invoke(TypeExtender.ll(2025374457u), e);
			}
			return null;
		}

		private SwitchOutcome TryLinkSwitch(string address, bool isListed)
		{
			onConsole?.Invoke(TypeExtender.ll(2025374375u) + address + (isListed ? TypeExtender.ll(2025374339u) : string.Empty));
			AraknisSwitch linked;
			lock (listLock)
			{
				// Matching is exact string equality, and a matched entry is relinked with the
				// current credentials and reported Active whatever its link does.
				linked = Switches.FirstOrDefault((AraknisSwitch x) => x.Switch.Address != null && address != null && x.Switch.Address == address);
			}
			if (linked != null)
			{
				linked.Switch.Link(address, username, password);
				return SwitchOutcome.Active;
			}
			SOLNOTECAraknis switchDevice = new SOLNOTECAraknis
			{
				onConsole = onConsole,
				onException = onException,
				onError = onError,
				TelnetPort = TelnetPort
			};
			bool loginRejected = false;
			// This temporary handler only records the rejection during the first Link; once the
			// device is kept it is replaced by one that forwards to this object.
			switchDevice.onInvalidLogin = delegate
			{
				loginRejected = true;
			};
			switchDevice.Link(address, username, password);
			if (loginRejected)
			{
				if (!gotInvalidLogin)
				{
					onInvalidLogin?.Invoke();
				}
				gotInvalidLogin = true;
				// A listed address sets gotNoSwitches; an unlisted strict one sets gotInvalidIP;
				// an unlisted, non-strict discovered address only sets gotInvalidLogin.
				if (isListed)
				{
					gotNoSwitches = true;
				}
				else if (strictAddresses.Contains(address))
				{
					gotInvalidIP = true;
				}
				switchDevice.Dispose();
				return SwitchOutcome.LoginFailed;
			}
			// A device that neither rejected the login nor linked is disposed and is not kept.
			if (!switchDevice.isLinked)
			{
				switchDevice.Dispose();
				return SwitchOutcome.NoSwitch;
			}
			AraknisSwitch araknisSwitch = new AraknisSwitch(switchDevice);
			switchDevice.onUpdate = delegate(SOLNOTECBaseDevice x)
			{
				onUpdate?.Invoke(x);
			};
			switchDevice.onInvalidLogin = delegate
			{
				onInvalidLogin?.Invoke();
			};
			switchDevice.onInvalidIP = delegate
			{
				onInvalidIP?.Invoke();
			};
			// The list is changed under the lock, and onAdd is raised after the lock is released.
			lock (listLock)
			{
				Switches.Add(araknisSwitch);
			}
			onAdd?.Invoke(araknisSwitch);
			return SwitchOutcome.Active;
		}

		private List<string> ssdp()
		{
			onConsole?.Invoke(string.Format(TypeExtender.ll(2025374354u), ssdpSeconds));
			List<string> found = new List<string>();
			try
			{
				List<SOLNOTECSsdpDevice> devices;
				using (SOLNOTECSsdp search = new SOLNOTECSsdp
				{
					onConsole = onConsole,
					onException = onException
				})
				{
					devices = search.Search(TypeExtender.ll(2025381247u), ssdpSeconds, null);
				}
				// Replies are grouped by address, so each responder is judged once across all of
				// its replies.
				foreach (IGrouping<string, SOLNOTECSsdpDevice> responder in devices.GroupBy((SOLNOTECSsdpDevice x) => x.Address))
				{
					// The first non-blank location among the responder's replies, or null if it
					// has none.
					string location = responder.Select((SOLNOTECSsdpDevice x) => x.Location?.Trim() ?? string.Empty).FirstOrDefault((string x) => x != string.Empty);
					if (responder.Any((SOLNOTECSsdpDevice x) => looksLikeSwitch(x.Server)))
					{
						found.Add(responder.Key);
						// The description is fetched only when no server header matched the strict
						// pattern.
						if (responder.Any((SOLNOTECSsdpDevice x) => isStrictSwitch(x.Server)) || (location != null && isStrictSwitch(fetchDescription(location))))
						{
							strictAddresses.Add(responder.Key);
						}
					}
					else
					{
						// Without a matching server header, a responder needs a location; its
						// description must look like a switch and must not contain the excluded
						// text.
						if (location == null)
						{
							continue;
						}
						string description = fetchDescription(location);
						if (looksLikeSwitch(description) && description.IndexOf(TypeExtender.ll(2025381198u), StringComparison.OrdinalIgnoreCase) < 0)
						{
							found.Add(responder.Key);
							if (isStrictSwitch(description))
							{
								strictAddresses.Add(responder.Key);
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				// An exception ends the search, but the addresses found so far are still returned.
				onException?.Invoke(TypeExtender.ll(2025381154u), e);
			}
			onConsole?.Invoke(TypeExtender.ll(2025381122u) + string.Join(TypeExtender.ll(2025381353u), found));
			return found;
		}

		/// <summary>
		/// True on the loose text or on the strict pattern, so every strict match also counts as a
		/// switch; null or empty gives false.
		/// </summary>
		private static bool looksLikeSwitch(string desc)
		{
			if (string.IsNullOrEmpty(desc))
			{
				return false;
			}
			return desc.IndexOf(TypeExtender.ll(2025376475u), StringComparison.OrdinalIgnoreCase) >= 0 || isStrictSwitch(desc);
		}

		private static bool isStrictSwitch(string desc)
		{
			if (string.IsNullOrEmpty(desc))
			{
				return false;
			}
			return Regex.IsMatch(desc, TypeExtender.ll(2025381361u), RegexOptions.IgnoreCase);
		}

		/// <summary>
		/// Returns the fetched body, or empty when the location is not an absolute URI, the request
		/// fails or there is no body. The host part (scheme and authority) and the path with query
		/// are sent separately.
		/// </summary>
		private string fetchDescription(string location)
		{
			onConsole?.Invoke(TypeExtender.ll(2025381325u) + location);
			try
			{
				if (!Uri.TryCreate(location, UriKind.Absolute, out Uri uri))
				{
					return string.Empty;
				}
				using (SOLNOTECHttp http = new SOLNOTECHttp(false, true)
				{
					onConsole = onConsole,
					onException = onException
				})
				{
					http.Link(uri.Scheme + TypeExtender.ll(2025381290u) + uri.Authority, descriptionSeconds, TypeExtender.ll(2025381308u));
					string description = http.getString(uri.PathAndQuery, 1) ?? string.Empty;
					// These captures feed only the console line; Groups[1].Value is empty when a
					// pattern does not match.
					string value = Regex.Match(description, TypeExtender.ll(2025381251u), RegexOptions.IgnoreCase).Groups[1].Value;
					string value2 = Regex.Match(description, TypeExtender.ll(2025380960u), RegexOptions.IgnoreCase).Groups[1].Value;
					string value3 = Regex.Match(description, TypeExtender.ll(2025380986u), RegexOptions.IgnoreCase).Groups[1].Value;
					onConsole?.Invoke(TypeExtender.ll(2025381325u) + uri.Host + TypeExtender.ll(2025380957u) + (http.Answered ? string.Format(TypeExtender.ll(2025380902u), http.Status, value, value2, value3) : http.NoAnswerReason));
					return description;
				}
			}
			catch (Exception e)
			{
				onException?.Invoke(TypeExtender.ll(2025381325u) + location, e);
			}
			return string.Empty;
		}

		/// <summary>
		/// Every device the search returns is added, because the search itself filters on the same
		/// loose text that looksLikeSwitch uses; Model or Type decides whether it is strict.
		/// </summary>
		private List<string> sddp()
		{
			onConsole?.Invoke(string.Format(TypeExtender.ll(2025380922u), sddpSeconds));
			List<string> found = new List<string>();
			try
			{
				using (SOLNOTECSddp search = new SOLNOTECSddp
				{
					onConsole = onConsole,
					onException = onException
				})
				{
					foreach (SOLNOTECSddpDevice device in search.Search(TypeExtender.ll(2025376475u), sddpSeconds))
					{
						found.Add(device.Address);
						if (isStrictSwitch(device.Model) || isStrictSwitch(device.Type))
						{
							strictAddresses.Add(device.Address);
						}
					}
				}
			}
			catch (Exception e)
			{
				onException?.Invoke(TypeExtender.ll(2025381095u), e);
			}
			onConsole?.Invoke(TypeExtender.ll(2025381063u) + string.Join(TypeExtender.ll(2025381353u), found));
			return found;
		}
	}
}
