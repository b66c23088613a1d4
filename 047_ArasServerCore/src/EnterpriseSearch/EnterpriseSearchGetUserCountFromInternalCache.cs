/*
 * Reports how many users belong to the World identity, as a userCount element in the response.
 * Main first builds cache settings from the request: cacheId, plus a sliding expiration that
 * defaults to ten minutes. It validates them and stores them in the shared
 * AccessControlCacheSettings, so they are in place before the user lookup runs. An optional
 * excludeUsersUnableToLogin flag is passed on to that lookup.
 */
using System;
using System.Globalization;
using System.Xml;
using Aras.Server.Core.AccessControl.Cache;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.PermissionsImplementation.GetUsersWithAccessToItems;

namespace Aras.Server.Core.EnterpriseSearch
{
    internal class EnterpriseSearchGetUserCountFromInternalCache : IInternalMethod
    {
        private readonly AccessControlCacheSettings _accessControlCacheSettings;
        private readonly IUserIdentityCache _userIdentityCache;
        private readonly IErrorLookup _errorLookup;
        private readonly ValidateCacheSettings _validateCacheSettings;

        public EnterpriseSearchGetUserCountFromInternalCache(
            AccessControlCacheSettings accessControlCacheSettings,
            IUserIdentityCache userIdentityCache,
            IErrorLookup errorLookup,
            ValidateCacheSettings validateCacheSettings)
        {
            _accessControlCacheSettings = accessControlCacheSettings;
            _userIdentityCache = userIdentityCache;
            _errorLookup = errorLookup;
            _validateCacheSettings = validateCacheSettings;
        }

        public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {            
            var itemNode = Soap.GetNotNullRequestItem(inDom, _errorLookup);
            SetAccessControlCacheSettings(itemNode);
            // Only the exact text "1" turns the flag on; a missing element or any other value
            // leaves it off.
            bool excludeUsersUnableToLogin = itemNode.SelectSingleNode("excludeUsersUnableToLogin")?.InnerText == "1";
            var result = _userIdentityCache.GetUserIdsByIdentityId(SysIdentities.World, excludeUsersUnableToLogin).Count.ToString(CultureInfo.InvariantCulture);
            WriteResultToXml(outDom, result);
        }

        private void SetAccessControlCacheSettings(XmlNode itemNode)
        {
            var slidingExpirationSecondsNode = itemNode.SelectSingleNode("slidingExpirationSeconds");
            // A missing element gives ten minutes. A present one must be whole seconds, for
            // example "90" gives 1 minute 30 seconds.
            var slidingExpiration = slidingExpirationSecondsNode == null ? TimeSpan.FromMinutes(10) :
                ConvertToTimeSpan(slidingExpirationSecondsNode.InnerText);
            var strCacheSettings = new CacheSettings
            {
                CacheId = itemNode.SelectSingleNode("cacheId")?.InnerText,
                SlidingExpiration = slidingExpiration
            };
            // Validation runs before the settings replace the shared ones.
            _validateCacheSettings.Ask(strCacheSettings);
            _accessControlCacheSettings.CacheSettings = strCacheSettings;
        }
        
        private static TimeSpan ConvertToTimeSpan(string slidingExpirationString)
        {
            int slidingExpirationSeconds;
            if (!int.TryParse(slidingExpirationString, out slidingExpirationSeconds))
            {
                // Non-numeric or out-of-range text, such as "1.5" or "", fails here rather than
                // falling back to the default.
                throw new ArgumentException("SlidingExpiration must be an integer");
            }
            return TimeSpan.FromSeconds(slidingExpirationSeconds);
        }
        
        private static void WriteResultToXml(XmlDocument xml, string result)
        {
            // Finds Result under Envelope/Body, accepting either the SOAP 1.1 envelope namespace
            // or no namespace on those two elements.
            var resultNode = xml.SelectSingleNode("/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/Result");
            var itemNode = xml.CreateElement("Item");
            // The result is an invariant-culture integer string, so this markup always parses to a
            // single userCount element.
            itemNode.InnerXml = "<userCount>" + result + "</userCount>";
            resultNode.AppendChild(itemNode);
        }
    }
}
