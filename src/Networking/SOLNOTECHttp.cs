using System;
using System.Net.Http;

namespace SOLNOTEC.Networking
{
    /// <summary>
    /// HTTP GETs against one base address, with what the last one got: whether the server answered,
    /// its status, or why there was no answer.
    /// </summary>
    public class SOLNOTECHttp : IDisposable
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;

        private readonly bool keepAlive;
        private readonly bool anyCertificate;
        private HttpClient client;

        /// <param name="keepAlive">Keep the connection open between requests.</param>
        /// <param name="anyCertificate">Accept any server certificate.</param>
        public SOLNOTECHttp(bool keepAlive, bool anyCertificate)
        {
            this.keepAlive = keepAlive;
            this.anyCertificate = anyCertificate;
        }

        public bool Answered { get; private set; }
        public int Status { get; private set; }
        public string NoAnswerReason { get; private set; } = string.Empty;

        /// <param name="baseAddress">Scheme and authority that request paths go to.</param>
        /// <param name="seconds">How long a request may take.</param>
        /// <param name="userAgent">The User-Agent sent.</param>
        public bool Link(string baseAddress, int seconds, string userAgent)
        {
            Dispose();
            if (!Uri.TryCreate(baseAddress, UriKind.Absolute, out Uri uri))
            {
                NoAnswerReason = $"Not an address: {baseAddress}";
                return false;
            }
            HttpClientHandler handler = new HttpClientHandler();
            if (anyCertificate) { handler.ServerCertificateCustomValidationCallback = (message, certificate, chain, errors) => true; }
            client = new HttpClient(handler) { BaseAddress = uri, Timeout = TimeSpan.FromSeconds(seconds) };
            client.DefaultRequestHeaders.ConnectionClose = !keepAlive;
            if (!string.IsNullOrEmpty(userAgent)) { client.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", userAgent); }
            return true;
        }

        /// <returns>The body of a successful answer, or null.</returns>
        public string getString(string path, int tries)
        {
            for (int i = 0; i < tries && client != null; i++)
            {
                onConsole?.Invoke($"GET {client.BaseAddress}{path}");
                try
                {
                    using (HttpResponseMessage response = client.GetAsync(path).GetAwaiter().GetResult())
                    {
                        Answered = true;
                        Status = (int)response.StatusCode;
                        return response.IsSuccessStatusCode ? response.Content.ReadAsStringAsync().GetAwaiter().GetResult() : null;
                    }
                }
                catch (Exception e)
                {
                    Answered = false;
                    NoAnswerReason = e.GetBaseException().Message;
                }
            }
            return null;
        }

        public void Dispose()
        {
            client?.Dispose();
            client = null;
        }
    }
}
