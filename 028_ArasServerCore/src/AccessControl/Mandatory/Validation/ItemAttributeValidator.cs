using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core.AccessControl.Mandatory.Validation
{
    /// <summary>
    /// Checks that each definition of an item attribute reads a property that the destination item
    /// type of its derived relationship has, of the attribute's data type.
    /// </summary>
    internal sealed class ItemAttributeValidator
    {
        private readonly ICacheProperties _cacheProperties;
        private readonly IErrorLookup _errorLookup;
        private readonly ICacheItemType _cacheItemType;

        public ItemAttributeValidator(ICacheProperties cacheProperties, IErrorLookup errorLookup, ICacheItemType cacheItemType)
        {
            _cacheProperties = cacheProperties;
            _errorLookup = errorLookup;
            _cacheItemType = cacheItemType;
        }

        /// <summary>The error messages; none when the attribute is valid.</summary>
        public IReadOnlyCollection<string> Validate(ItemAttributeInfo itemAttribute)
        {
            // Flattens the errors of every definition; ToList runs each lazy per-definition check
            // now.
            return itemAttribute.AttributeDefinitions.SelectMany(d => Validate(itemAttribute, d)).ToList();
        }

        /// <summary>
        /// An iterator, so nothing is looked up until it is enumerated; each definition yields at
        /// most one message.
        /// </summary>
        internal IEnumerable<string> Validate(ItemAttributeInfo itemAttribute, ItemAttributeDefinitionInfo definition)
        {
            // The destination item type comes from the derived relationship's
            // DestinationItemTypeId.
            var destinationItemType = _cacheItemType.GetItemType(CriteriaType.Id, definition.DerivedRelationshipInfo.DestinationItemTypeId);
            var property = destinationItemType.GetProperty(_cacheProperties, definition.PropertyName);
            // A property missing from the destination item type yields one message naming the item
            // type and the property.
            if (property == null)
            {
                yield return string.Format(CultureInfo.InvariantCulture, _errorLookup.Lookup("mp_ItemTypeShouldContainUsedProperty"),
                    destinationItemType.Name, definition.PropertyName);
            }
            else if (property.DataType != itemAttribute.Type)
            {
                yield return string.Format(CultureInfo.InvariantCulture, _errorLookup.Lookup("ac_IncompatiblePropertyDataType"),
                    property.Name, property.DataType.InnDataTypesToString(), itemAttribute.Type.InnDataTypesToString(), itemAttribute.Name);
            }
        }
    }
}
