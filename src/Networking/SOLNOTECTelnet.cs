using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace SOLNOTEC.Networking
{
    /// <summary>
    /// A Telnet session: sends lines, reads the answer up to a pattern, and answers the server's
    /// option negotiation (echo and suppress-go-ahead accepted, anything else refused).
    /// </summary>
    public class SOLNOTECTelnet : IDisposable
    {
        private const byte IAC = 255, DONT = 254, DO = 253, WONT = 252, WILL = 251, SB = 250, SE = 240;
        private const byte ECHO = 1, SUPPRESSGOAHEAD = 3;
        private const byte ESCAPE = 27;

        /// <summary>Each text sent and received.</summary>
        public Action<string> onRead;
        public Action<string, Exception> onException;
        /// <summary>The server closed or reset the session.</summary>
        public Action onReset;

        private TcpClient client;
        private NetworkStream stream;
        private readonly StringBuilder received = new StringBuilder();
        private readonly Decoder decoder = Encoding.UTF8.GetDecoder();
        private byte command;        // The IAC command being read: 0 for none, IAC after IAC alone.
        private bool inSubnegotiation;

        public bool Connect(string host, int port, int ms)
        {
            try
            {
                client = new TcpClient();
                if (client.ConnectAsync(host, port).Wait(ms))
                {
                    stream = client.GetStream();
                    return true;
                }
            }
            catch (Exception e) { onRead?.Invoke($"{host}:{port} {e.GetBaseException().Message}"); }
            Dispose();
            return false;
        }

        /// <summary>Sends the escape key.</summary>
        public bool SendReceiveString() => write(new byte[] { ESCAPE });

        /// <summary>Sends a line.</summary>
        public bool SendReceiveString(string text)
        {
            onRead?.Invoke(text);
            return write(Encoding.UTF8.GetBytes(text + "\r\n"));
        }

        /// <summary>
        /// Reads until what has come matches the pattern, then gives what came up to the end of its
        /// last match (all of it for an empty pattern) and keeps the rest for the next read.
        /// </summary>
        /// <returns>The text, or null when nothing matched within the time or the session ended.</returns>
        public string SendReceiveString(string pattern, int ms)
        {
            if (stream == null) { return null; }
            Regex search = new Regex(pattern ?? string.Empty, RegexOptions.RightToLeft);
            DateTime end = DateTime.UtcNow.AddMilliseconds(ms);
            byte[] chunk = new byte[4096];
            try
            {
                while (true)
                {
                    if (received.Length > 0)
                    {
                        string text = received.ToString();
                        Match match = search.Match(text);
                        if (match.Success)
                        {
                            int length = match.Index + match.Length;
                            received.Remove(0, length);
                            return text.Substring(0, length);
                        }
                    }
                    int wait = (int)(end - DateTime.UtcNow).TotalMilliseconds;
                    if (wait <= 0 || !client.Client.Poll(wait * 1000, SelectMode.SelectRead)) { return null; }
                    int count = stream.Read(chunk, 0, chunk.Length);
                    if (count == 0) { onReset?.Invoke(); return null; }
                    string got = decode(chunk, count);
                    if (got.Length > 0) { onRead?.Invoke(got); received.Append(got); }
                }
            }
            catch (IOException) { onReset?.Invoke(); }
            catch (SocketException) { onReset?.Invoke(); }
            catch (Exception e) { onException?.Invoke(nameof(SendReceiveString), e); }
            return null;
        }

        public void Dispose()
        {
            stream?.Dispose();
            client?.Dispose();
            stream = null;
            client = null;
        }

        private bool write(byte[] data)
        {
            try
            {
                if (stream == null) { return false; }
                stream.Write(data, 0, data.Length);
                return true;
            }
            catch (Exception e) { onException?.Invoke(nameof(SendReceiveString), e); }
            return false;
        }

        /// <summary>Takes the Telnet commands out of what came, answering those that ask.</summary>
        private string decode(byte[] data, int count)
        {
            List<byte> text = new List<byte>();
            for (int i = 0; i < count; i++)
            {
                byte b = data[i];
                if (command == 0)
                {
                    if (b == IAC) { command = IAC; }
                    else if (!inSubnegotiation) { text.Add(b); }
                }
                else if (command == IAC)
                {
                    command = (b >= WILL && b <= DONT) ? b : (byte)0;
                    if (b == IAC && !inSubnegotiation) { text.Add(b); }
                    if (b == SB) { inSubnegotiation = true; }
                    if (b == SE) { inSubnegotiation = false; }
                }
                else
                {
                    answer(command, b);
                    command = 0;
                }
            }
            byte[] bytes = text.ToArray();
            char[] chars = new char[decoder.GetCharCount(bytes, 0, bytes.Length)];
            decoder.GetChars(bytes, 0, bytes.Length, chars, 0);
            return new string(chars);
        }

        private void answer(byte verb, byte option)
        {
            bool agree = option == SUPPRESSGOAHEAD || (verb == WILL && option == ECHO);
            if (verb == WILL) { write(new byte[] { IAC, agree ? DO : DONT, option }); }
            if (verb == DO) { write(new byte[] { IAC, agree ? WILL : WONT, option }); }
        }
    }
}
