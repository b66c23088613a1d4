using System;
using System.Linq;
using Aras.Server.Core;

namespace Aras.Server.ConfigurableWebServices
{
    /// <summary>
    /// Reports whether a property may not be set to null, which holds when the schema entry or the
    /// cached item-type property is marked required.
    /// </summary>
    internal static class RequiredPropertiesValidator
    {
        public static bool IsNullForbidden(ValidationContext validationContext,
            Microsoft.OData.Edm.EdmEntityType cwsItemTypeName, string cwsPropertyName)
        {
            var typeDef = validationContext.SchemaDefinition.Types[cwsItemTypeName.Name];

            // First throws InvalidOperationException when no cached property matches the name
            // (ignoring case), so the property must exist in the cache even if the schema lacks
            // it.
            var itemType = validationContext.CacheItemType.GetItemType(Aras.Server.Core.CriteriaType.Id, typeDef.ItemType)
                .GetProperties(validationContext.CacheProperties)
                .First(x => x.Name.Equals(cwsPropertyName, StringComparison.OrdinalIgnoreCase));
            
            // A name missing from the schema's Properties gives false, whatever the cached flag
            // says.
            return typeDef.Properties.TryGetValue(cwsPropertyName, out PropertyDefinition propDef)
                   && (propDef.IsRequired || itemType.IsRequired);
        }
    }
}
