/*
 * Keeps session values in a private dictionary. Reading a missing key gives null and storing null
 * deletes the key, so an absent key and a null value look the same.
 */
using System.Collections.Generic;
using Aras.Server.Core;

namespace Aras.Server
{
    /// <summary>
    /// Session state that lives only as long as this object, for requests that may not use the
    /// HTTP session.
    /// </summary>
    internal class PerInstanceSessionState : IInnovatorSession
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public object this[string key]
        {
            get => _values.TryGetValue(key, out var value) ? value : null;
            set
            {
                if (value == null)
                {
                    _values.Remove(key);
                }
                else
                {
                    _values[key] = value;
                }
            }
        }

        public string ArasSessionId { get; set; }

        public System.Threading.Tasks.Task Abandon(System.Action callback)
        {
            // Values and the session id are cleared even if the callback throws. Its exception
            // then propagates from the call itself, not through the returned task.
            try
            {
                callback();
            }
            finally
            {
                _values.Clear();
                ArasSessionId = null;
            }

            return System.Threading.Tasks.Task.CompletedTask;
        }
    }
}
