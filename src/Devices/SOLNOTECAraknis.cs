/*
 * Manages a PoE switch over Telnet. Every operation that talks to the switch opens a new session
 * under telnetLock, logs in, runs text commands, parses the plain-text replies and closes the
 * session. Link stores the address and credentials and forces a refresh. A refresh reads each
 * port's power state, then the names for ports 1 up to the highest number found, and merges both
 * into the shared Ports list, raising onAdd or onUpdate. Toggling or renaming a port enters
 * configuration for that one port; a failed toggle reverts the port and re-reads the switch. Login
 * failures are sorted into rejected credentials or an unreachable device, and each is reported
 * once until the next successful login or Link.
 */
namespace SOLNOTEC.Devices
{
    using SOLNOTEC.BaseClass;
    using SOLNOTEC.Networking;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary>
    /// A manager for controlling POE switches using the Telnet protocol.
    /// </summary>
    public class SOLNOTECAraknis : SOLNOTECBaseActions
    {
        /// <summary>
        /// getPortNumber treats any number outside 1 to maxPorts as "not a port line", so higher
        /// ports in the output are ignored.
        /// </summary>
        public const int maxPorts = 48;
        /// <summary>
        /// The same value also caps send at 20 pages of paged output.
        /// </summary>
        public const int minRefreshSeconds = 20;  // Minimum time between automatic refreshes.

        /// <summary>
        /// Null between operations. connect creates it and disconnect disposes it, and both happen
        /// only while telnetLock is held.
        /// </summary>
        private SOLNOTECTelnet telnet;
        /// <summary>
        /// Set by reportLoginFailure to stop repeated onInvalidIP or onInvalidLogin events. Cleared
        /// by a successful connect and by Link.
        /// </summary>
        private bool hasReportedConnectionIssue;
        private int telnetPort = 23;
        public int TelnetPort { get => telnetPort; set => telnetPort = value; }
        private int telnetTimeoutMs = 5000;
        public int timeoutMs { get => telnetTimeoutMs; set => telnetTimeoutMs = value; }
        /// <summary>
        /// Link swaps in a new list when the address changes, so a caller still holding the old
        /// list reference will not see ports added later.
        /// </summary>
        private List<AraknisPort> ports = new List<AraknisPort>();
        public List<AraknisPort> Ports { get => ports; }
        /// <summary>
        /// Serializes refresh, Command, sendCommand and Dispose, so two sessions never overlap on
        /// the shared telnet field.
        /// </summary>
        private readonly object telnetLock = new object();
        private string username = string.Empty;
        private string password = string.Empty;
        /// <summary>
        /// Taken from the login prompt: trailing '#', '&gt;' and spaces are removed, then leading
        /// and trailing '*' and spaces. For example, "*SW-24 #" becomes "SW-24". send uses it to
        /// build its prompt search.
        /// </summary>
        private string promptPrefix = string.Empty;
        /// <summary>
        /// Empty, TELNETCONNECTIONFAILED or TELNETLOGINREJECTED, describing only the latest connect
        /// attempt. reportLoginFailure and checkLogin read it.
        /// </summary>
        private string loginFailure = string.Empty;
        /// <summary>
        /// Starting at MinValue lets the first unforced refresh run. It is set before connecting,
        /// so a failed attempt also starts the 20-second wait.
        /// </summary>
        private DateTime lastRefreshRequest = DateTime.MinValue;

        /// <summary>
        /// Constructor.
        /// </summary>
        public SOLNOTECAraknis()
        {
            // Nothing to do right now.
        }

        /// <summary>
        /// Replace the list of ports.
        /// </summary>
        /// <param name="newPorts">New list of ports.</param>
        private void replacePorts(List<AraknisPort> newPorts) => ports = newPorts;

        /// <summary>
        /// Turn the class into a single string containing useful information for debugging.
        /// </summary>
        /// <returns>String</returns>
        public override string ToString()
        {
            // sendCredentials sets Model from the login prompt; until Model is non-empty, the
            // class name is returned.
            return (!string.IsNullOrEmpty(Model)) ? Model : "SOLNOTECAraknis";
        }

        /// <summary>
        /// Initiate control of the device, and remove the ports of a device linked before at another
        /// address.
        /// </summary>
        /// <param name="ip">IP address or hostname of the device.</param>
        /// <param name="username">Login username.</param>
        /// <param name="password">Login password.</param>
        public void Link(string ip, string username, string password)
        {
            // The password is left out of the console message.
            onConsole?.Invoke($"{nameof(Link)} {ip} {username}");
            // Linking the same address again keeps the port objects that callers hold.
            if ((ip?.Trim() ?? string.Empty) != Address)
            {
                // Ports of the previous device are stopped, and isLinked stays false until a
                // refresh finds ports.
                foreach (AraknisPort port in Ports) { port.setStop(); }
                replacePorts(new List<AraknisPort>());
                isLinked = false;
            }
            Address = ip?.Trim() ?? string.Empty;
            this.username = username?.Trim() ?? string.Empty;
            this.password = password ?? string.Empty;
            // Clearing the flag lets the first failure after relinking raise an event again.
            hasReportedConnectionIssue = false;
            // The checks run after the fields are stored, so an empty address or credential still
            // replaces the old values but opens no connection.
            if (Address == string.Empty) { onInvalidIP?.Invoke(); return; }
            if (this.username == string.Empty || this.password == string.Empty) { onInvalidLogin?.Invoke(); return; }
            onBegin?.Invoke();
            // A forced refresh skips the 20-second wait. refresh catches its own exceptions, so
            // onEnd is still raised.
            refresh(true);
            onEnd?.Invoke();
        }

        /// <summary>
        /// Get the device's POE ports.
        /// </summary>
        public void Refresh()
        {
            onConsole?.Invoke(nameof(Refresh));
            // Does nothing if any refresh attempt, including the one in Link, started less than
            // minRefreshSeconds ago.
            refresh(false);
        }

        /// <summary>
        /// Send a command and read any ouput.
        /// </summary>
        /// <param name="command">Command string to send to the device.</param>
        /// <returns>Response string from the device.</returns>
        public string Command(string command)
        {
            onConsole?.Invoke($"{nameof(Command)} {command}");
            lock (telnetLock)
            {
                // connect has already reported the failure through its events; the caller only
                // gets an empty string.
                if (!connect()) { return string.Empty; }
                string ret = send(command);
                // Each call opens and closes its own session.
                disconnect();
                return ret;
            }
        }

        /// <summary>
        /// Remove anything that might be causing instability.
        /// </summary>
        public override void Dispose()
        {
            onConsole?.Invoke($"{nameof(Dispose)}");
            try
            {
                // Ports are stopped first. Taking the lock makes the disconnect wait for any
                // operation in progress.
                foreach (AraknisPort port in Ports) { port.setStop(); }
                lock (telnetLock) { disconnect(); }
            }
            catch (Exception e) { onException?.Invoke($"{nameof(Dispose)}", e); }
        }

        /// <summary>
        /// Login to the device and then immediately logout.
        /// </summary>
        /// <param name="ip">IP address string to test against.</param>
        /// <returns>Whether or not the login is okay.</returns>
        public bool? checkLogin(string ip, string username, string password)
        {
            // Returns true when login succeeds; false when credentials are missing or the switch
            // rejects them; null for an empty address, any other failure, or an exception.
            onConsole?.Invoke($"{nameof(checkLogin)} {ip} {username}");
            ip = ip?.Trim() ?? string.Empty;
            if (ip == string.Empty) { return null; }
            if (string.IsNullOrWhiteSpace(username) || string.IsNullOrEmpty(password)) { return false; }
            // A separate instance keeps this object's session, Model, Address and ports untouched.
            // Only the callbacks, port and timeout are copied.
            var checker = new SOLNOTECAraknis
            {
                onConsole = onConsole,
                onException = onException,
                TelnetPort = TelnetPort,
                timeoutMs = timeoutMs,
                Address = ip
            };
            try
            {
                checker.username = username.Trim();
                checker.password = password;
                // The flag makes reportLoginFailure() return early, so this check raises no invalid
                // IP or invalid login events and reports only through its return value.
                checker.hasReportedConnectionIssue = true;
                bool connected;
                lock (checker.telnetLock)
                {
                    connected = checker.connect();
                    checker.disconnect();
                }
                if (connected) { return true; }
                // Only an explicit rejection, or ten reads without reaching a prompt, gives false.
                // Connection failures, resets and an unrecognized final prompt leave another value
                // or an empty one and give null.
                if (checker.loginFailure == SOLNOTEC_String.TELNETLOGINREJECTED) { return false; }
                return null;
            }
            catch (Exception e)
            {
                onException?.Invoke(nameof(checkLogin), e);
                return null;
            }
            finally { checker.Dispose(); }
        }

        #region Internal
        // ::::::::::::::::::::::::::::::::::: REFRESH :::::::::::::::::::::::::::::::::::::::

        private void refresh(bool forceRefresh)
        {
            onConsole?.Invoke($"{nameof(refresh)} {forceRefresh}");
            try
            {
                Dictionary<int, bool> portPowerStates;
                int numPorts;
                Dictionary<int, string> portNames;
                lock (telnetLock)
                {
                    if (!forceRefresh)
                    {
                        // Unforced refreshes inside the 20-second window return before any
                        // connection is made.
                        if ((DateTime.UtcNow - lastRefreshRequest).TotalSeconds < minRefreshSeconds) { return; }
                    }
                    lastRefreshRequest = DateTime.UtcNow;
                    // A failed connection marks every known port unavailable and leaves the list
                    // as it is.
                    if (!connect()) { portLinkUpdate(false); return; }
                    // The counter output tells both which ports exist and whether each is powered.
                    portPowerStates = getPortStatus(send("sh poe counter"));
                    // The highest port found bounds the names query. With ports 2 and 5 found, the
                    // range requested is eth 1/0/1-5.
                    numPorts = portPowerStates.Count == 0 ? 0 : portPowerStates.Keys.Max();
                    portNames = numPorts == 0 ? new Dictionary<int, string>() : getPortNames(send($"show interface port eth 1/0/1-{numPorts} descriptions"));
                    disconnect();
                }
                // With no ports parsed, isLinked and Ports are left unchanged. connect has already
                // marked the existing ports available.
                if (portPowerStates.Count == 0) { onError?.Invoke($"{SOLNOTEC_String.TELNETREFRESHEMPTY} {Model}"); return; }
                isLinked = true;
                foreach (int portNumber in portPowerStates.Keys.OrderBy(x => x))
                {
                    // A port with no parsed name, or an empty one, is named INTERFACE followed by
                    // its number, for example INTERFACE7.
                    if (!portNames.TryGetValue(portNumber, out string name) || string.IsNullOrEmpty(name)) { name = $"{SOLNOTEC_String.INTERFACE}{portNumber}"; }
                    AraknisPort port = Ports.FirstOrDefault(x => x.Number == portNumber);
                    if (port == null)
                    {
                        // A new port raises only onAdd, not onUpdate, and gets this manager's
                        // console callback.
                        port = new AraknisPort(this, portNumber, name, portPowerStates[portNumber])
                        {
                            onConsole = this.onConsole,
                        };
                        Ports.Add(port);
                        onAdd?.Invoke(port);
                        continue;
                    }
                    // Ports missing from the latest listing stay in Ports; known ports get
                    // onUpdate only when UpdateStatus returns true.
                    if (port.UpdateStatus(name, portPowerStates[portNumber], Model)) { onUpdate?.Invoke(port); }
                }
            }
            catch (Exception e) { onException?.Invoke(SOLNOTEC_String.TELNETREFRESHFAILED, e); }
        }

        /// <summary>
        /// Keeps lines that carry a port number from 1 to maxPorts and match POEPOWERSTATUS. The
        /// first line per port wins, and the port counts as on when group 1 equals ENABLE, ignoring
        /// case.
        /// </summary>
        private Dictionary<int, bool> getPortStatus(string source)
        {
            onConsole?.Invoke($"{nameof(getPortStatus)}");
            Dictionary<int, bool> rawPorts = new Dictionary<int, bool>();
            foreach (string line in splitLines(source))
            {
                int number = getPortNumber(line);
                if (number < 1 || rawPorts.ContainsKey(number)) { continue; }
                Match searchPower = Regex.Match(line, SOLNOTEC_Regex.POEPOWERSTATUS, RegexOptions.IgnoreCase);
                if (!searchPower.Success) { continue; }
                rawPorts[number] = searchPower.Groups[1].Value.Equals(SOLNOTEC_String.ENABLE, StringComparison.OrdinalIgnoreCase);
            }
            return rawPorts;
        }

        /// <summary>
        /// Reads names by column position. A header line, one that matches PORTDESCRIPTIONSCOLUMNS
        /// and has no port number, sets the start and end columns from where its two groups begin.
        /// Data lines use columns 5 to 24 until a header is seen.
        /// </summary>
        private Dictionary<int, string> getPortNames(string source)
        {
            onConsole?.Invoke($"{nameof(getPortNames)}");
            const int startChar = 5;
            int nameStartIndex = startChar;
            int nameEndIndex = 24;
            Dictionary<int, string> rawPorts = new Dictionary<int, string>();
            foreach (string line in splitLines(source))
            {
                Match header = Regex.Match(line, SOLNOTEC_Regex.PORTDESCRIPTIONSCOLUMNS, RegexOptions.IgnoreCase);
                // The non-short-circuit '&' means getPortNumber runs even when the header does not
                // match.
                if (header.Success & getPortNumber(line) < 1)
                {
                    nameStartIndex = header.Groups[1].Index;
                    nameEndIndex = header.Groups[2].Index;
                    continue;
                }
                int number = getPortNumber(line);
                // Lines no longer than the start column are skipped, and the first name found for
                // a port wins.
                if (number >= 1 && !rawPorts.ContainsKey(number) && line.Length > nameStartIndex)
                {
                    // Math.Min clips short lines. With start 5, end 24 and a 20-character line,
                    // this is Substring(5, 15), which takes the rest of the line.
                    rawPorts[number] = line.Substring(nameStartIndex, Math.Min(nameEndIndex, line.Length) - nameStartIndex).Trim();
                }
            }
            return rawPorts;
        }

        /// <summary>
        /// Returns 0 when there is no match, when group 1 does not parse as an int (including
        /// overflow), or when it is outside 1 to maxPorts. Callers treat 0 as "not a port line".
        /// </summary>
        private static int getPortNumber(string text)
        {
            Match search = Regex.Match(text, SOLNOTEC_Regex.CHECKPORTNUMBER);
            if (!search.Success || !int.TryParse(search.Groups[1].Value, out int number)) { return 0; }
            return (number >= 1 && number <= maxPorts) ? number : 0;
        }

        /// <summary>
        /// CARRIAGERETURN is removed before splitting on '\n', so CRLF and LF input give the same
        /// lines. A null source yields one empty string.
        /// </summary>
        private static IEnumerable<string> splitLines(string source) => (source ?? string.Empty).Replace(SOLNOTEC_String.CARRIAGERETURN, string.Empty).Split('\n');

        // :::::::::::::::::::::::::::::::::::: POE ::::::::::::::::::::::::::::::::::::::::::

        internal void togglePort(AraknisPort port, bool state)
        {
            // The update is optimistic: the port shows the new state and raises onUpdate before
            // the switch is contacted.
            onConsole?.Invoke($"{nameof(togglePort)} {port.Number} {state}");
            bool oldState = port.isOn;
            port.setOpenClose(state);
            onUpdate?.Invoke(port);
            if (sendCommand(
                port.Number,
                $"{SOLNOTEC_String.TELNETSETPOE} {(state ? SOLNOTEC_String.ENABLE : SOLNOTEC_String.DISABLE)}")
            ) { return; }
            // Fail; revert.
            port.setOpenClose(oldState);
            onUpdate?.Invoke(port);
            refresh(true);
        }

        /// <summary>
        /// Unlike togglePort, the name changes only after the switch accepts the command. Blank
        /// names are ignored.
        /// </summary>
        internal void renamePort(AraknisPort port, string name)
        {
            onConsole?.Invoke($"{nameof(renamePort)} {port.Number} {name}");
            name = name?.Trim() ?? string.Empty;
            if (name == string.Empty) { return; }
            if (sendCommand(
                port.Number,
                $"{SOLNOTEC_String.TELNETRENAMEPORT} {name}")
            ){
                // onUpdate is raised regardless of what UpdateStatus returns.
                port.UpdateStatus(name, port.isOn, Model);
                onUpdate?.Invoke(port);
            }
        }
        #endregion

        #region Telnet
        // :::::::::::::::::::::::::: CONNECT & DISCONNECT :::::::::::::::::::::::::::::::::::

        /// <summary>
        /// Creates a new telnet session with the device and logs in.
        /// </summary>
        /// <returns>Whether or not we think we're logged in.</returns>
        private bool connect()
        {
            onConsole?.Invoke($"{nameof(connect)} {Address} {TelnetPort}");
            // Closes any session left by an earlier exception before opening a new one.
            disconnect();
            // The failure is cleared so it reflects this attempt only.
            loginFailure = string.Empty;
            telnet = new SOLNOTECTelnet
            {
                onRead = onConsole,
                onException = onException,
                onReset = telnetReset,
            };
            // A failed TCP connection is always reported as a bad address.
            if (!telnet.Connect(Address, TelnetPort, timeoutMs))
            {
                loginFailure = SOLNOTEC_String.TELNETCONNECTIONFAILED;
                disconnect();
                reportLoginFailure();
                return false;
            }
            // sendCredentials sets loginFailure itself, or leaves it empty when the final prompt
            // is not recognized; reportLoginFailure then reports onInvalidIP.
            if (!sendCredentials())
            {
                disconnect();
                reportLoginFailure();
                return false;
            }
            // The reply to TELNETNOPAGING is discarded; send still handles paged output either
            // way.
            send(SOLNOTEC_String.TELNETNOPAGING);
            hasReportedConnectionIssue = false;
            // Ports marked unavailable by an earlier failure become available again, each raising
            // onUpdate.
            portLinkUpdate(true);
            return true;
        }

        /// <summary>
        /// Disconnects from the telnet session.
        /// </summary>
        private void disconnect()
        {
            onConsole?.Invoke(nameof(disconnect));
            // Safe to call repeatedly; later calls find telnet null and return.
            if (telnet == null) { return; }
            telnet.Dispose();
            telnet = null;
        }

        /// <summary>
        /// Reacts to one prompt per read, for at most ten reads. The flags record what has been
        /// sent, so a prompt that repeats can be told apart from a first prompt.
        /// </summary>
        private bool sendCredentials()
        {
            onConsole?.Invoke(nameof(sendCredentials));
            string trafficIn;
            const int safetyLoop = 10;
            int safetyIndex;
            bool passwordIsSent = false;
            bool enableIsSent = false;
            bool escapeIsSent = false;
            for (safetyIndex = 0; safetyIndex < safetyLoop; safetyIndex++)
            {
                trafficIn = telnet.SendReceiveString(string.Empty, timeoutMs);
                if (trafficIn == null)
                {
                    // On the first empty read, the parameterless SendReceiveString is tried once.
                    // If it returns true, an empty line is sent and reading resumes.
                    if (!escapeIsSent && telnet.SendReceiveString())
                    {
                        escapeIsSent = true;
                        telnet.SendReceiveString(string.Empty);
                        continue;
                    }
                    // A failure already set, for example by telnetReset, is kept; otherwise silence
                    // after the password counts as a rejected login.
                    if (loginFailure == string.Empty) { loginFailure = passwordIsSent ? SOLNOTEC_String.TELNETLOGINREJECTED : SOLNOTEC_String.TELNETCONNECTIONFAILED; }
                    return false;
                }
                // Any of the three failure texts anywhere in the received text ends the login as
                // rejected.
                if (trafficIn.Contains(SOLNOTEC_String.TELNETLOGININCORRECT) || trafficIn.Contains(SOLNOTEC_String.TELNETLOGINFAILED) || trafficIn.Contains(SOLNOTEC_String.TELNETLOGINDENIED))
                {
                    loginFailure = SOLNOTEC_String.TELNETLOGINREJECTED;
                    return false;
                }
                if (Regex.IsMatch(trafficIn, SOLNOTEC_Regex.PROMPTUSERNAME, RegexOptions.IgnoreCase))
                {
                    // A username prompt after the password has been sent means the credentials
                    // were refused.
                    if (passwordIsSent)
                    {
                        loginFailure = SOLNOTEC_String.TELNETLOGINREJECTED;
                        return false;
                    }
                    telnet.SendReceiveString(username);
                    continue;
                }
                // Unlike the username check, this match is case-sensitive.
                if (Regex.IsMatch(trafficIn, SOLNOTEC_Regex.PROMPTPASSWORD))
                {
                    passwordIsSent = true;
                    sendPassword(password);
                    continue;
                }
                // A plain substring check; the enable-password prompt is answered with an empty
                // line.
                if (trafficIn.Contains(SOLNOTEC_Regex.PROMPTENABLEPASSWORD))
                {
                    telnet.SendReceiveString(string.Empty);
                    continue;
                }

                #region Get prompt must end on login
                // Only the last line of the received text is used to judge the prompt.
                string endOfFeed = splitLines(trafficIn).Last().Trim();
                // A '>' prompt gets ENABLE sent once; a second '>' falls through and is judged
                // below.
                if (endOfFeed.EndsWith(">") & !enableIsSent)
                {
                    enableIsSent = true;
                    telnet.SendReceiveString(SOLNOTEC_String.ENABLE);
                    continue;
                }
                promptPrefix = endOfFeed.TrimEnd(new char[] { '#', '>', ' ' }).Trim(new char[] { '*', ' ' });
                if (promptPrefix != string.Empty) { Model = promptPrefix; }
                // Login counts as successful only when the prompt ends with PROMPTSUFFIX;
                // otherwise loginFailure stays as it was.
                return endOfFeed.EndsWith(SOLNOTEC_String.PROMPTSUFFIX);
                #endregion
            }
            // Ten reads without reaching a final prompt count as a rejected login.
            loginFailure = SOLNOTEC_String.TELNETLOGINREJECTED;
            return false;
        }

        /// <summary>
        /// Requires a session from a successful connect; telnet must not be null.
        /// </summary>
        private string send(string commandToSend)
        {
            onConsole?.Invoke($"{nameof(send)} {commandToSend}");
            List<string> lines;
            string response = string.Empty;
            string page;
            int i;

            // Regex.Escape makes characters such as '.' or '(' in the prompt name match literally.
            // Before the first login the prefix is empty.
            string promptSearch = promptPrefix == string.Empty ? string.Empty : $"{Regex.Escape(promptPrefix)}{SOLNOTEC_Regex.PROMPTSUFFIXCHARACTERS}";
            telnet.SendReceiveString(commandToSend);
            for (i = 0; i < minRefreshSeconds; i++)
            {
                page = telnet.SendReceiveString($"{SOLNOTEC_Regex.PROMPTSEARCHSTART}{promptSearch}{SOLNOTEC_Regex.PROMPTSEARCHEND}", timeoutMs);
                // A read that returns null ends the loop, keeping whatever pages were gathered.
                if (page == null) { break; }
                // Paged output: the more marker is removed and an empty line asks for the next
                // page, up to 20 pages.
                if (page.EndsWith(SOLNOTEC_String.PROMPTSUFFIXMORE))
                {
                    response += page.Replace(SOLNOTEC_String.PROMPTSUFFIXMORE, string.Empty);
                    telnet.SendReceiveString(string.Empty);  // Next page.
                }
                else
                {
                    response += page;
                    break;
                }
            }
            lines = splitLines(response).ToList();
            // The echoed command is dropped only when the first line contains it.
            if (lines.Count > 0 && commandToSend != string.Empty && lines[0].Contains(commandToSend)) { lines.RemoveAt(0); }  // First line is command response sometimes.
            if (lines.Count > 0) { lines.RemoveAt(lines.Count - 1); }  // Last line is always the device prompt.
            return string.Join(SOLNOTEC_String.NEWLINE, lines);
        }

        private void sendPassword(string passwordToSend)
        {
            onConsole?.Invoke(nameof(sendPassword));
            // The logger is detached so the password is not echoed to onConsole, then restored.
            Action<string> tempLogger = telnet.onRead;
            telnet.onRead = null;
            telnet.SendReceiveString(passwordToSend);
            telnet.onRead = tempLogger;
        }

        // ::::::::::::::::::::::::::::::::::::: UTIL ::::::::::::::::::::::::::::::::::::::::

        private void reportLoginFailure()
        {
            onConsole?.Invoke($"{SOLNOTEC_String.LOGIN} {loginFailure}");
            // Its nice not to report twice due to connection issues and then the first refresh.
            if (hasReportedConnectionIssue) { return; }
            hasReportedConnectionIssue = true;
            // A rejected login raises onInvalidLogin; every other failure, including an empty
            // loginFailure, raises onInvalidIP.
            if (loginFailure == SOLNOTEC_String.TELNETLOGINREJECTED) { onInvalidLogin?.Invoke(); return; }
            onInvalidIP?.Invoke();  // Connection or some password prompt issue we can't understand (maybe none available).
        }

        /// <summary>
        /// Enters configuration, selects the port, runs the command, then exits and disconnects.
        /// Returns false on connection failure, an error reply or an exception. After an exception
        /// the session stays open until the next connect closes it.
        /// </summary>
        private bool sendCommand(int portNumber, string command)
        {
            onConsole?.Invoke($"{nameof(sendCommand)} {portNumber} {command}");
            try
            {
                lock (telnetLock)
                {
                    if (!connect()) { portLinkUpdate(false); return false; }
                    send(SOLNOTEC_String.TELNETCONFIG);
                    send($"{SOLNOTEC_String.TELNETSELECTPORT} {portNumber}");
                    string response = send(command);
                    send(SOLNOTEC_String.TELNETEXIT);
                    disconnect();
                    // Only the reply to the port command is checked; the replies to the
                    // configuration, port selection and exit steps are discarded.
                    if (Regex.IsMatch(response, SOLNOTEC_Regex.COMMANDERROR, RegexOptions.IgnoreCase))
                    {
                        onError?.Invoke($"{SOLNOTEC_String.TELNETBADRESPONSE} Port: {portNumber} Command: {command} Response: {response.Trim()}");
                        return false;
                    }
                    return true;
                }
            }
            catch (Exception e) { onException?.Invoke(SOLNOTEC_String.COMMUNICATIONSFAILED, e); }
            return false;
        }

        private void portLinkUpdate(bool available)
        {
            onConsole?.Invoke($"{nameof(portLinkUpdate)} {available}");
            // Only ports whose flag actually changes raise onUpdate. ToList takes a snapshot
            // before any handler runs.
            foreach (AraknisPort port in Ports.Where(x => x.isAvailable != available).ToList()) { port.isAvailable = available; onUpdate?.Invoke(port); }
        }

        /// <summary>
        /// Passed to each session as onReset in connect. sendCredentials fills loginFailure only
        /// while it is empty, so a reset during login stays a connection failure.
        /// </summary>
        private void telnetReset()
        {
            // A reset of the session counts as a connection failure, so reportLoginFailure() reports
            // a bad address.
            loginFailure = SOLNOTEC_String.TELNETCONNECTIONFAILED;
        }
        #endregion
    }
}
