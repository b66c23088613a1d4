using System;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.Core
{
    /// <summary>
    /// The extended properties item types allow (their ItemType_xPropertyDefinition rows). Their
    /// values tables are made by no part of the server, so the database holds none, and its extended
    /// properties count as not supported: there is no values table to secure.
    /// </summary>
    internal class XPropertiesInternal : IXProperties
    {
        private readonly CacheXProperties _cacheXProperties;
        private readonly ICacheProperties _cacheProperties;

        public XPropertiesInternal(ICacheXProperties cacheXProperties, ICacheProperties cacheProperties)
        {
            _cacheXProperties = (CacheXProperties)cacheXProperties;
            _cacheProperties = cacheProperties;
        }

        public bool IsXPropertiesSupported => false;

        public IList<PropertyInfo> GetAllowedXProperties(string itemTypeId, bool includeInherited = false)
        {
            var info = _cacheXProperties.Info;
            return info.Allowed
                .Where(a => string.Equals(a.ItemTypeId, itemTypeId, StringComparison.OrdinalIgnoreCase) && (includeInherited || !a.IsInherited)
                    && info.Definitions.ContainsKey(a.XPropertyId))
                .Select(a => (PropertyInfo)new AllowedXProperty(info.Definitions[a.XPropertyId]) { SourceId = itemTypeId })
                .ToList();
        }

        public PropertyInfo GetPropertyInfoForItemType(string itemTypeId, string propertyName)
        {
            return XProperties.IsXPropertyName(propertyName)
                ? GetAllowedXProperties(itemTypeId, true).FirstOrDefault(p => string.Equals(p.Name, propertyName, StringComparison.OrdinalIgnoreCase))
                : _cacheProperties.GetPropertyInfo(itemTypeId, propertyName);
        }

        /// <summary>The get of the item type's allowed definitions, among the relationships the client reads with it.</summary>
        public string ExtendGetItemTypeForClientByXProperties()
        {
            return "<Item type='ItemType_xPropertyDefinition' action='get'><related_id><Item type='xPropertyDefinition' action='get'/></related_id></Item>";
        }

        public void RebuildSecuredFunction(string xPropertyDefinitionId)
        {
        }
    }
}
