using System;
using System.IO;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// A flag that is set while a file of a given name exists in a folder; checked every second once
    /// started.
    /// </summary>
    public class SOLNOTECFileFlag : IDisposable
    {
        private const double checkSeconds = 1;

        public Action<string, Exception> onException;
        public Action<bool> onChanged;

        private readonly string path;
        private SOLNOTECPolling polling;

        public SOLNOTECFileFlag(string folder, string name)
        {
            path = Path.Combine(folder, name);
        }

        public bool isSet { get; private set; }

        public void Start()
        {
            check();
            polling = new SOLNOTECPolling { onException = onException, onTimedout = check };
            polling.Start(checkSeconds);
        }

        private void check()
        {
            bool exists = File.Exists(path);
            if (exists == isSet) { return; }
            isSet = exists;
            onChanged?.Invoke(exists);
        }

        public void Dispose() => polling?.Dispose();
    }
}
