/*
 * Adapts an ASP.NET Core ISession to the Innovator session interface by storing every indexer
 * value as a JSON string with full type names, so objects come back as their original runtime
 * type. Setting null removes the key, and ArasSessionId is stored as a plain string rather than
 * JSON.
 */
using System;
using System.Threading.Tasks;
using Aras.Server.Core;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace Aras.Server
{
    internal class InnovatorSession : IInnovatorSession
    {
        private const string ArasSessionIdKey = "arasSESSID";
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All };
        private readonly ISession _session;

        internal InnovatorSession(ISession session, TimeSpan timeout)
        {
            _session = session;
            Timeout = timeout;
        }

        public object this[string key]
        {
            get
            {
                var value = _session.GetString(key);

                // A missing key returns null and an empty string returns itself, both without
                // deserializing.
                return !string.IsNullOrEmpty(value)
                           ? JsonConvert.DeserializeObject(value, Settings)
                           : value;
            }
            set
            {
                var valueToSave = value == null ? null : JsonConvert.SerializeObject(value, Settings);
                SetValue(key, valueToSave);
            }
        }

        public string SessionID => _session.Id;

        public string ArasSessionId
        {
            get => _session.GetString(ArasSessionIdKey);
            set => SetValue(ArasSessionIdKey, value);
        }

        public TimeSpan Timeout { get; }

        /// <summary>
        /// The session is cleared and committed even when the callback throws; the exception then
        /// still reaches the caller.
        /// </summary>
        public async Task Abandon(Action callback)
        {
            try
            {
                callback();
            }
            finally
            {
                _session.Clear();
                await _session.CommitAsync();
            }
        }

        private void SetValue(string key, string value)
        {
            if (value == null)
            {
                _session.Remove(key);
            }
            else
            {
                _session.SetString(key, value);
            }
        }
    }
}
