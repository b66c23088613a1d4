/*
 * Provides non-blocking per-key locks inside the current process using Monitor. Each key gets one
 * shared lock object, kept in a static dictionary for the life of the process.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Aras.Server.Core
{
    internal class InprocLocker : ILocker
    {
        private static readonly ConcurrentDictionary<string, object> Locks = new ConcurrentDictionary<string, object>();

        public void ReleaseLock(object lockObject)
        {
            if (lockObject == null)
            {
                return;
            }

            Monitor.Exit(lockObject);
        }

        public object TryGetLock(string key, ref bool lockTaken)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException(nameof(key));
            }

            var lockObject = Locks.GetOrAdd(key, new object());
            // Returns null when another thread holds the lock. A non-null result must be passed to
            // ReleaseLock on the same thread, while passing null there does nothing.
            Monitor.TryEnter(lockObject, ref lockTaken);

            return lockTaken ? lockObject : null;
        }
    }
}
