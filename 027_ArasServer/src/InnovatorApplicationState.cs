using System.Collections.Concurrent;
using System.Threading;
using Aras.Server.Core;

namespace Aras.Server
{
    /// <summary>
    /// State shared by all requests of the process. Lock and Unlock hold one lock for a
    /// read-then-write; single reads and writes are safe without it.
    /// </summary>
    internal class InnovatorApplicationState : IInnovatorApplicationState
    {
        private readonly ConcurrentDictionary<string, object> _values = new ConcurrentDictionary<string, object>();
        private readonly object _lock = new object();

        public object this[string key]
        {
            get => _values.TryGetValue(key, out var value) ? value : null;
            set => _values[key] = value;
        }

        public void Lock() => Monitor.Enter(_lock);

        public void Unlock() => Monitor.Exit(_lock);
    }
}
