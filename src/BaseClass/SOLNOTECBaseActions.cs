using System;

namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// A device manager: the events it raises to its owner and the device it talks to.
    /// </summary>
    public class SOLNOTECBaseActions : IDisposable
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action<string> onError;
        public Action onInvalidLogin;
        public Action onInvalidIP;
        public Action onBegin;
        public Action onEnd;
        public Action<SOLNOTECBaseDevice> onAdd;
        public Action<SOLNOTECBaseDevice> onUpdate;

        public string Address { get; set; } = string.Empty;
        public string Model { get; set; } = string.Empty;

        /// <summary>Set once the device has answered with its state.</summary>
        public bool isLinked { get; set; }

        public virtual void Dispose()
        {

        }
    }
}
