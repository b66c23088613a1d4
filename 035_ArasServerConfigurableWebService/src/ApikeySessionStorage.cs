/*
 * Saves and reads API keys in the Innovator session under a key built from an item's id, so an
 * item with id "X" uses the key "apikey_X".
 */
using System.Xml;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.ConfigurableWebServices
{
    internal class ApikeySessionStorage : IApikeySessionStorage
    {
        internal const string KeyPrefix = "apikey_";

        private readonly IInnovatorSession _session;
        private readonly IErrorLookup _errorLookup;

        public ApikeySessionStorage(IInnovatorSession session, IErrorLookup errorLookup)
        {
            _session = session;
            _errorLookup = errorLookup;
        }

        public void SaveApikey(XmlElement item, string apikey)
        {
            var key = BuildKey(item);
            _session[key] = apikey;
        }

        public string TryGetApikey(XmlElement item)
        {
            var key = BuildKey(item);
            // The "as" cast gives null when nothing is stored under the key or the stored value is
            // not a string.
            var apikey = _session[key] as string;
            return apikey;
        }

        private string BuildKey(XmlElement item)
        {
            var itemId = XmlItem.GetNotEmptyId(item, _errorLookup);
            return KeyPrefix + itemId;
        }
    }
}
