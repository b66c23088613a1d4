using System.Collections.Generic;
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.GraphNavigation;

namespace Aras.Server.GraphNavigation.Builders
{
    /// <summary>
    /// The behaviour of the gn_DefaultNodePropertiesBuilder method, used when a node or connector
    /// type names no value builder: each type property gives its own value.
    /// </summary>
    public class DefaultNodePropertiesBuilder : NodePropertiesGetterBase
    {
        public override IDictionary<string, string> GetPropertyValues(IList<Item> items, IReadOnlyList<TypeProperty> properties, ItemTypeInfo itemType)
        {
            var result = new Dictionary<string, string>();
            foreach (var property in properties)
            {
                result[property.Name] = property.GetValue(items, itemType);
            }

            return result;
        }
    }
}
