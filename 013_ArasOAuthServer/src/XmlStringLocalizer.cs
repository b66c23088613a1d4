/*
 * Looks up localized strings for the current UI culture from a cache of resource lists shared with
 * the factory. On first use of a culture, the resource manager loads its list and the result, even
 * null, is stored. A missing key falls back to the key itself, flagged as not found. Because the
 * cache is keyed by the exact culture name, "de" and "de-DE" are loaded and stored separately.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Extensions.Localization;

namespace Aras.OAuth.Server
{
    internal class XmlStringLocalizer : IStringLocalizer
    {
        private readonly IResourceManager _resourceManager;
        private readonly ConcurrentDictionary<string, IList<LocalizedResourceData>> _cache;

        public XmlStringLocalizer(IResourceManager resourceManager, ConcurrentDictionary<string, IList<LocalizedResourceData>> cache)
        {
            _resourceManager = resourceManager;
            _cache = cache;
        }

        public LocalizedString this[string name]
        {
            get
            {
                if (name == null)
                {
                    throw new ArgumentNullException(nameof(name));
                }
                var currentCulture = System.Globalization.CultureInfo.CurrentUICulture;
                var value = GetLocalizedString(name, currentCulture.Name);

                // For example, a missing key "error.x" returns a LocalizedString with name and
                // value both "error.x" and ResourceNotFound true.
                return new LocalizedString(name, value ?? name, value == null);
            }
        }

        public LocalizedString this[string name, params object[] arguments]
        {
            get
            {
                if (name == null)
                {
                    throw new ArgumentNullException(nameof(name));
                }
                var currentCulture = System.Globalization.CultureInfo.CurrentUICulture;
                var value = GetLocalizedString(name, currentCulture.Name);

                if (value != null)
                {
                    // Arguments are applied only to found values, and a missing key returns the
                    // bare key unformatted. A template that refers to more placeholders than there
                    // are arguments throws FormatException.
                    value = string.Format(CultureInfo.InvariantCulture, value, arguments);
                }

                return new LocalizedString(name, value ?? name, value == null);
            }
        }

        private String GetLocalizedString(string name, string cultureName)
        {
            // Under concurrent first access GetOrAdd may run the loader more than once, but only
            // one result is stored for the culture.
            var localizedResources = _cache.GetOrAdd(cultureName, cultureNameX =>
            {
                return _resourceManager.GetLocalizedResources(cultureNameX);
            });

            // Keys match case-insensitively. If a key appears twice, the first entry wins. When
            // both the requested culture and English failed, the cached list is null and no entry
            // is found.
            var localizedResourceData = localizedResources?.FirstOrDefault(localizedResourceData => string.Equals(localizedResourceData.Key, name, StringComparison.OrdinalIgnoreCase));

            return localizedResourceData?.Value;
        }

        /// <summary>
        /// The includeParentCultures flag is not consulted: only the exact current culture's list
        /// is returned, or nothing when it failed to load.
        /// </summary>
        public IEnumerable<LocalizedString> GetAllStrings(bool includeParentCultures)
        {
            var localizedResources = _cache.GetOrAdd(CultureInfo.CurrentUICulture.Name, cultureNameX =>
            {
                return _resourceManager.GetLocalizedResources(cultureNameX);
            });

            return (localizedResources ?? Enumerable.Empty<LocalizedResourceData>())
                .Select(resourceData => new LocalizedString(resourceData.Key, resourceData.Value, false));
        }
    }
}
