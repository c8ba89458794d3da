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
		private enum SwitchOutcome
		{
			Active,
			LoginFailed,
			NoSwitch
		}

		private List<AraknisSwitch> switches = new List<AraknisSwitch>();

		private bool gotInvalidLogin;

		private bool gotInvalidIP;

		private bool gotNoSwitches;

		private HashSet<string> sddpAddresses = new HashSet<string>();

		public List<AraknisSwitch> Switches => switches;

		public bool useSddp { get; set; } = true;


		public int sddpSeconds { get; set; } = 3;


		public bool useSsdp { get; set; } = true;


		public int ssdpSeconds { get; set; } = 3;


		public int descriptionSeconds { get; set; } = 2;


		public int TelnetPort { get; set; } = 23;


		private readonly object listLock = new object();

		private string username = string.Empty;

		private string password = string.Empty;

		public SOLNOTECAraknisSwitches()
		{
		}

		public override void Dispose()
		{
			onConsole?.Invoke(TypeExtender.ll(2025374602u));
			lock (listLock)
			{
				foreach (AraknisSwitch @switch in Switches)
				{
					@switch.Switch.Dispose();
				}
			}
		}

		public bool Link(string username, string password, IEnumerable<string> addresses = null)
		{
			onConsole?.Invoke(TypeExtender.ll(2025374325u) + username);
			try
			{
				this.username = username?.Trim() ?? string.Empty;
				this.password = password ?? string.Empty;
				gotInvalidLogin = false;
				gotInvalidIP = false;
				gotNoSwitches = false;
				sddpAddresses.Clear();
				if (this.username == string.Empty || this.password == string.Empty)
				{
					onInvalidLogin?.Invoke();
					return true;
				}
				onBegin?.Invoke();
				IEnumerable<string> enumerable = addresses ?? Enumerable.Empty<string>();
				List<string> list = (from x in enumerable
									 select x?.Trim() ?? string.Empty into x
									 where x != string.Empty
									 select x).Distinct().ToList();
				List<string> list2 = new List<string>();
				if (useSsdp)
				{
					list2.AddRange(ssdp());
				}
				if (useSddp)
				{
					list2.AddRange(sddp());
				}
				bool flag = false;
				foreach (string item in list.Concat(list2).Distinct())
				{
					if (TryLinkSwitch(item, list.Contains(item)) == SwitchOutcome.NoSwitch && list.Contains(item))
					{
						flag = true;
					}
				}
				int count;
				lock (listLock)
				{
					count = Switches.Count;
				}
				if (count == 0)
				{
					onError?.Invoke(TypeExtender.ll(2025374289u));
				}
				onEnd?.Invoke();
				return !flag && (gotInvalidIP || gotNoSwitches || count > 0);
			}
			catch (Exception e)
			{
				onException?.Invoke(TypeExtender.ll(2025374263u), e);
			}
			return false;
		}

		public bool? checkLogin(string username, string password, IEnumerable<string> addresses = null)
		{
			onConsole?.Invoke(TypeExtender.ll(2025374231u) + username);
			try
			{
				string text = (addresses ?? Enumerable.Empty<string>()).Select((string x) => x?.Trim() ?? string.Empty).FirstOrDefault((string x) => x != string.Empty);
				if (text == null)
				{
					lock (listLock)
					{
						text = (from x in Switches
								select x.Switch.Address?.Trim() ?? string.Empty).FirstOrDefault((string x) => x != string.Empty);
					}
				}
				if (text == null && !string.IsNullOrWhiteSpace(username) && !string.IsNullOrEmpty(password))
				{
					return null;
				}
				SOLNOTECAraknis solnoTecAraknis = new SOLNOTECAraknis
				{
					onConsole = onConsole,
					onException = onException,
					TelnetPort = TelnetPort
				};
				if (text == null)
				{
					return false;
				}
				return solnoTecAraknis.checkLogin(text, username, password);
			}
			catch (Exception e)
			{
				onException?.Invoke(TypeExtender.ll(2025374457u), e);
			}
			return null;
		}

		private SwitchOutcome TryLinkSwitch(string address, bool isListed)
		{
			string hostName = address;
			onConsole?.Invoke(TypeExtender.ll(2025374375u) + hostName + (isListed ? TypeExtender.ll(2025374339u) : string.Empty));
			AraknisSwitch araknisSwitch;
			lock (listLock)
			{
				araknisSwitch = Switches.FirstOrDefault((AraknisSwitch x) => x.Switch.Address != null && hostName != null && x.Switch.Address == hostName);
			}
			if (araknisSwitch != null)
			{
				araknisSwitch.Switch.Link(hostName, username, password);
				return SwitchOutcome.Active;
			}
			SOLNOTECAraknis switchDevice = new SOLNOTECAraknis
			{
				onConsole = onConsole,
				onException = onException,
				onError = onError,
				TelnetPort = TelnetPort
			};
			bool status = false;
			switchDevice.onInvalidLogin = delegate
			{
				status = true;
			};
			switchDevice.Link(hostName, username, password);
			if (status)
			{
				if (!gotInvalidLogin)
				{
					onInvalidLogin?.Invoke();
				}
				gotInvalidLogin = true;
				if (isListed)
				{
					gotNoSwitches = true;
				}
				else if (sddpAddresses.Contains(hostName))
				{
					gotInvalidIP = true;
				}
				switchDevice.Dispose();
				return SwitchOutcome.LoginFailed;
			}
			if (!switchDevice.isLinked)
			{
				switchDevice.Dispose();
				return SwitchOutcome.NoSwitch;
			}
			AraknisSwitch araknisSwitch2 = new AraknisSwitch(switchDevice);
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
			lock (listLock)
			{
				Switches.Add(araknisSwitch2);
			}
			onAdd?.Invoke(araknisSwitch2);
			return SwitchOutcome.Active;
		}

		private List<string> ssdp()
		{
			onConsole?.Invoke(string.Format(TypeExtender.ll(2025374354u), ssdpSeconds));
			List<string> list = new List<string>();
			try
			{
				List<SOLNOTECSsdpDevice> devices;
				using (SOLNOTECSsdp solnoTecSsdp = new SOLNOTECSsdp
				{
					onConsole = onConsole,
					onException = onException
				})
				{
					devices = solnoTecSsdp.Search(TypeExtender.ll(2025381247u), ssdpSeconds, null);
				}
				foreach (IGrouping<string, SOLNOTECSsdpDevice> item in from x in devices
																	group x by x.inventory into z
																	select z)
				{
					string text = (from x in item
								   select x.Location into y
								   select y?.Trim() ?? string.Empty).FirstOrDefault((string x) => x != string.Empty);
					if (item.Any((SOLNOTECSsdpDevice x) => looksLikeSwitch(x.Server)))
					{
						list.Add(item.Key);
						if (item.Any((SOLNOTECSsdpDevice x) => isStrictSwitch(x.Server)) || (text != null && isStrictSwitch(fetchDescription(text))))
						{
							sddpAddresses.Add(item.Key);
						}
					}
					else
					{
						if (text == null)
						{
							continue;
						}
						string text2 = fetchDescription(text);
						if (looksLikeSwitch(text2) && text2.IndexOf(TypeExtender.ll(2025381198u), StringComparison.OrdinalIgnoreCase) < 0)
						{
							list.Add(item.Key);
							if (isStrictSwitch(text2))
							{
								sddpAddresses.Add(item.Key);
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				onException?.Invoke(TypeExtender.ll(2025381154u), e);
			}
			onConsole?.Invoke(TypeExtender.ll(2025381122u) + string.Join(TypeExtender.ll(2025381353u), list));
			return list;
		}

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

		private string fetchDescription(string location)
		{
			onConsole?.Invoke(TypeExtender.ll(2025381325u) + location);
			try
			{
				if (!Uri.TryCreate(location, UriKind.Absolute, out Uri uri))
				{
					return string.Empty;
				}
				using (SOLNOTECHttp solnoTecHttp = new SOLNOTECHttp(false, true)
				{
					onConsole = onConsole,
					onException = onException
				})
				{
					solnoTecHttp.Link(uri.Scheme + TypeExtender.ll(2025381290u) + uri.Authority, descriptionSeconds, TypeExtender.ll(2025381308u));
					string text = solnoTecHttp.getString(uri.PathAndQuery, 1) ?? string.Empty;
					string value = Regex.Match(text, TypeExtender.ll(2025381251u), RegexOptions.IgnoreCase).Groups[1].Value;
					string value2 = Regex.Match(text, TypeExtender.ll(2025380960u), RegexOptions.IgnoreCase).Groups[1].Value;
					string value3 = Regex.Match(text, TypeExtender.ll(2025380986u), RegexOptions.IgnoreCase).Groups[1].Value;
					onConsole?.Invoke(TypeExtender.ll(2025381325u) + uri.Host + TypeExtender.ll(2025380957u) + (solnoTecHttp.Answered ? string.Format(TypeExtender.ll(2025380902u), solnoTecHttp.Status, value, value2, value3) : solnoTecHttp.NoAnswerReason));
					return text;
				}
			}
			catch (Exception e)
			{
				onException?.Invoke(TypeExtender.ll(2025381325u) + location, e);
			}
			return string.Empty;
		}

		private List<string> sddp()
		{
			onConsole?.Invoke(string.Format(TypeExtender.ll(2025380922u), sddpSeconds));
			List<string> list = new List<string>();
			try
			{
				SOLNOTECSddp solnoTecSddp = new SOLNOTECSddp
				{
					onConsole = onConsole,
					onException = onException
				};
				try
				{
					foreach (SOLNOTECSddpDevice item in solnoTecSddp.Search(TypeExtender.ll(2025376475u), sddpSeconds))
					{
						list.Add(item.Address);
						if (isStrictSwitch(item.Model) || isStrictSwitch(item.Type))
						{
							sddpAddresses.Add(item.Address);
						}
					}
				}
				finally
				{
					if (solnoTecSddp != null)
					{
						((IDisposable)solnoTecSddp).Dispose();
					}
				}
			}
			catch (Exception e)
			{
				onException?.Invoke(TypeExtender.ll(2025381095u), e);
			}
			onConsole?.Invoke(TypeExtender.ll(2025381063u) + string.Join(TypeExtender.ll(2025381353u), list));
			return list;
		}
	}
}
