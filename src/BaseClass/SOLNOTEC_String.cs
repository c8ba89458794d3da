namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// Texts of a switch's Telnet command line: the commands sent, the answers looked for, and the
    /// messages reported.
    /// </summary>
    public static class SOLNOTEC_String
    {
        public const string ENABLE = "enable";
        public const string DISABLE = "disable";
        public const string INTERFACE = "Port ";
        public const string LOGIN = "Login";
        public const string CARRIAGERETURN = "\r";
        public const string NEWLINE = "\n";
        public const string PROMPTSUFFIX = "#";
        public const string PROMPTSUFFIXMORE = "--More--";

        public const string TELNETNOPAGING = "terminal length 0";
        public const string TELNETCONFIG = "configure";
        public const string TELNETSELECTPORT = "interface port";
        public const string TELNETSETPOE = "poe";
        public const string TELNETRENAMEPORT = "description";
        public const string TELNETEXIT = "exit";

        public const string TELNETLOGININCORRECT = "Login incorrect";
        public const string TELNETLOGINFAILED = "Login failed";
        public const string TELNETLOGINDENIED = "Access denied";
        public const string TELNETLOGINREJECTED = "Login rejected";
        public const string TELNETCONNECTIONFAILED = "Connection failed";
        public const string TELNETREFRESHEMPTY = "No PoE ports listed by";
        public const string TELNETREFRESHFAILED = "Refresh failed";
        public const string TELNETBADRESPONSE = "Command refused.";
        public const string COMMUNICATIONSFAILED = "Communications failed";
    }

    /// <summary>
    /// Patterns for a switch's Telnet answers.
    /// </summary>
    public static class SOLNOTEC_Regex
    {
        /// <summary>Group 1: the port of a listing line that starts with unit/slot/port.</summary>
        public const string CHECKPORTNUMBER = @"^\s*\d+/\d+/(\d+)\b";
        /// <summary>Group 1: the PoE column, the word after the port.</summary>
        public const string POEPOWERSTATUS = @"^\s*\S+\s+([a-z]+)";
        /// <summary>The description listing's header: group 1 starts the name column, group 2 the next.</summary>
        public const string PORTDESCRIPTIONSCOLUMNS = @"^\s*Port\s+(Description)\s+(\S+)";
        public const string PROMPTUSERNAME = @"(user\s*name|login)\s*:\s*$";
        public const string PROMPTPASSWORD = @"Password\s*:\s*$";
        /// <summary>Looked for as plain text.</summary>
        public const string PROMPTENABLEPASSWORD = "Enable password:";
        /// <summary>After the prompt's name: a mode such as (config), then # or &gt;.</summary>
        public const string PROMPTSUFFIXCHARACTERS = @"(?:\([\w-]+\))?[#>] ?";
        /// <summary>With PROMPTSEARCHEND around the prompt: the prompt, or the more marker, ends the answer.</summary>
        public const string PROMPTSEARCHSTART = @"(?:\*?";
        public const string PROMPTSEARCHEND = @"|" + SOLNOTEC_String.PROMPTSUFFIXMORE + @")$";
        /// <summary>A line of the answer that starts with %.</summary>
        public const string COMMANDERROR = @"(?m)^\s*%";
    }
}
