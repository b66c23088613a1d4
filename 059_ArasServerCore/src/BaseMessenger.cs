/*
 * Runs a subclass's blocking Listen method on a background thread that is started on demand and
 * stopped by Close. EnsureListeningStarted checks, locks, then checks again, so concurrent callers
 * cannot start a second thread while one is alive.
 */
using System;
using System.Threading;

namespace Aras.Server.Core
{
    internal abstract class BaseMessenger : IMessenger
    {
        private readonly object _sync = new object();
        private Thread _thread;

        public abstract void Send(string message);

        public void EnsureListeningStarted(Action<string> callback, Action listeningRecoveredAction)
        {
            if (this.IsListening())
            {
                return;
            }

            lock (this._sync)
            {
                if (!this.IsListening())
                {
                    _thread = new Thread(() => Listen(callback, listeningRecoveredAction));
                    // A background thread does not keep the process running after foreground
                    // threads exit.
                    _thread.IsBackground = true;
                    _thread.Start();
                }
            }
        }

        protected abstract void Listen(Action<string> callback, Action listeningRecoveredAction);

        public void Close()
        {
            if (!this.IsListening())
            {
                return;
            }

            this.StopListening();
            // Join blocks until Listen returns, so StopListening must make Listen exit or Close
            // waits forever.
            this._thread.Join();
            this._thread = null;
        }

        protected abstract void StopListening();

        public bool IsListening()
        {
            // The field is read once into a local so that Close setting it to null cannot cause a
            // null dereference between the two checks.
            var thread = this._thread;
            return thread != null && thread.IsAlive;
        }
    }
}
