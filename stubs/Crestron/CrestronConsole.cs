// Stand-in for the controller's console (Crestron.SimplSharp), which no registry serves.
using System;

namespace Crestron.SimplSharp
{
    public static class CrestronConsole
    {
        /// <summary>
        /// The control system's side of SendControlSystemCommand: takes the command and gives its
        /// answer. The stand-in has no control system, so a host or test sets it; none means no answer.
        /// </summary>
        public static Func<string, string> ControlSystemCommandHandler;

        public static void PrintLine(string message) => Console.WriteLine(message);

        public static bool SendControlSystemCommand(string command, ref string response)
        {
            Func<string, string> handler = ControlSystemCommandHandler;
            if (handler == null) { return false; }
            response = handler(command) ?? string.Empty;
            return true;
        }
    }
}
