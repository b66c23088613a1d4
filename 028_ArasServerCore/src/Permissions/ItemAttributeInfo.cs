using System;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.Core
{
    /// <summary>
    /// An item attribute: a named, typed value that access rules read from an item (or the user)
    /// through the derived relationship one of its definitions names for the item's type.
    /// </summary>
    [Serializable]
    internal class ItemAttributeInfo
    {
        public ItemAttributeInfo(string id, string name, InnovatorDataType type, IReadOnlyCollection<ItemAttributeDefinitionInfo> attributeDefinitions)
        {
            Id = id;
            Name = name;
            Type = type;
            AttributeDefinitions = attributeDefinitions;
        }

        public string Id { get; }

        public string Name { get; }

        public InnovatorDataType Type { get; }

        public IReadOnlyCollection<ItemAttributeDefinitionInfo> AttributeDefinitions { get; }

        /// <summary>The definition for items of the type; null when the attribute has none for it.</summary>
        public ItemAttributeDefinitionInfo FindItemAttributeDefinition(ItemTypeInfo itemType)
        {
            return AttributeDefinitions.FirstOrDefault(d => GuidModuleInternal.EqualityComparer.Equals(d.DefinedOnItemTypeId, itemType.Id));
        }
    }
}
