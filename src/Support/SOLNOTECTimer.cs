using System;
using System.Threading;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// Calls an action after a number of seconds, once or again every so many seconds, until
    /// disposed.
    /// </summary>
    public class SOLNOTECTimer : IDisposable
    {
        private readonly Timer timer;

        /// <param name="repeat">Call again every seconds after the first call.</param>
        /// <param name="atOnce">Make the first call now instead of after the seconds.</param>
        public SOLNOTECTimer(Action action, double seconds, bool repeat, bool atOnce)
        {
            TimeSpan period = TimeSpan.FromSeconds(seconds);
            timer = new Timer(_ => action(), null, atOnce ? TimeSpan.Zero : period, repeat ? period : Timeout.InfiniteTimeSpan);
        }

        public void Dispose() => timer.Dispose();
    }
}
