using System;
using System.Threading;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// Calls onTimedout every so many seconds on a thread of its own until disposed; what it throws
    /// goes to onException.
    /// </summary>
    public class SOLNOTECPolling : IDisposable
    {
        /// <summary>Run below normal thread priority.</summary>
        public bool lowPriority = true;
        public Action<string, Exception> onException;
        public Action onTimedout;

        private readonly ManualResetEvent stopped = new ManualResetEvent(false);
        private Thread thread;

        public void Start(double seconds)
        {
            if (thread != null) { return; }
            thread = new Thread(() =>
            {
                while (!stopped.WaitOne(TimeSpan.FromSeconds(seconds)))
                {
                    try { onTimedout?.Invoke(); }
                    catch (Exception e) { onException?.Invoke(nameof(SOLNOTECPolling), e); }
                }
            })
            {
                IsBackground = true,
                Priority = lowPriority ? ThreadPriority.BelowNormal : ThreadPriority.Normal,
            };
            thread.Start();
        }

        public void Dispose() => stopped.Set();
    }
}
