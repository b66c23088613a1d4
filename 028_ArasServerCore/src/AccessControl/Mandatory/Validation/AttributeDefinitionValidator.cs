/*
 * Validates one item attribute definition in two steps. Its derived relationship's implementation
 * query is parsed and checked, and those errors start the list. The cached item attribute that
 * owns a definition with the same id is then found. When one exists, the property and data type
 * checks of ItemAttributeValidator are appended.
 */
using System.Collections.Generic;
using System.Linq;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core.AccessControl.Mandatory.Validation
{
    /// <summary>
    /// Checks an item attribute definition: the implementation query of its derived relationship,
    /// and the property it reads against the data type of its item attribute.
    /// </summary>
    internal sealed class AttributeDefinitionValidator
    {
        private readonly ICachePermissions _cachePermissions;
        private readonly IImplementationQueryParser _implementationQueryParser;
        private readonly IItemAttributeDefinitionDrImplementationQueryValidator _implementationQueryValidator;
        private readonly ItemAttributeValidator _itemAttributeValidator;

        public AttributeDefinitionValidator(
            ICacheProperties cacheProperties,
            ICacheItemType cacheItemType,
            ICachePermissions cachePermissions,
            IErrorLookup errorLookup,
            IImplementationQueryParser implementationQueryParser,
            IItemAttributeDefinitionDrImplementationQueryValidator implementationQueryValidator)
        {
            _cachePermissions = cachePermissions;
            _implementationQueryParser = implementationQueryParser;
            _implementationQueryValidator = implementationQueryValidator;
            // The item attribute validator is built here from the injected caches and error lookup
            // instead of being injected itself.
            _itemAttributeValidator = new ItemAttributeValidator(cacheProperties, errorLookup, cacheItemType);
        }

        /// <summary>The error messages; none when the definition is valid.</summary>
        public IReadOnlyCollection<string> Validate(ItemAttributeDefinitionInfo itemAttributeDefinition)
        {
            // The definition must carry its derived relationship info; its implementation query is
            // what gets parsed.
            var queryDefinition = _implementationQueryParser.Parse(itemAttributeDefinition.DerivedRelationshipInfo.ImplementationQuery);
            var errors = _implementationQueryValidator.Validate(queryDefinition).ToList();

            // An attribute owns the definition when any of its definitions has the same id under
            // the GUID comparer. When none does, for example when the definition is not yet in the
            // cache, only the query errors are returned.
            var itemAttribute = _cachePermissions.GetItemAttributes()
                .FirstOrDefault(a => a.AttributeDefinitions.Any(d => GuidModuleInternal.EqualityComparer.Equals(d.Id, itemAttributeDefinition.Id)));
            if (itemAttribute != null)
            {
                errors.AddRange(_itemAttributeValidator.Validate(itemAttribute, itemAttributeDefinition));
            }

            return errors;
        }
    }
}
