/*
 * Fills in default $select lists on GET requests only. When the top-level query has no $select, it
 * selects every property whose type is primitive or a list. Each $expand entry without its own
 * $select gets the same kind of list from the type it resolves to, and expands that resolve to no
 * type are left unchanged.
 */
using System.Linq;
using Aras.Server.Core;
using Aras.Server.OData;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;

namespace Aras.Server.ConfigurableWebServices
{
    internal class CwsExpandPreprocessor : ICwsExpandPreprocessor
    {
        public void AddDefaultSelectIfEmptyOnGet(IODataRules odataRules, TypeDefinition typeDefinition, SchemaDefinition schemaDefinition)
        {
            if (odataRules.RequestHttpMethod != HttpRequestMethod.Get)
            {
                return;
            }

            // A null RawContent means the client sent no $select, so any explicit select is kept
            // as it is.
            if (odataRules.QueryOptions.Select?.RawContent == null)
            {
                var selectPropertyListAlias = typeDefinition.Properties
                    .Where(property => IsPropertyTypePrimitiveOrList(property.Value, schemaDefinition))
                    .Select(property => property.Key);

                odataRules.QueryOptions.Select = new SelectStatement(string.Join(',', selectPropertyListAlias));
            }

            // Expand entries that already carry a $select are filtered out and never overwritten.
            foreach (var (expandInnovatorType, queryOptions) in odataRules.QueryOptions.Expand
                .Where(x => x.Value.Select?.RawContent == null))
            {
                var innovatorTypeNameAlias = GetExpandDataSource(expandInnovatorType, typeDefinition, schemaDefinition);
                // A null alias means neither a relationship nor an item-valued property matched,
                // so this expand keeps no select.
                if (innovatorTypeNameAlias != null)
                {
                    var selectPropertyListAlias = schemaDefinition.Types[innovatorTypeNameAlias].Properties
                        .Where(property => IsPropertyTypePrimitiveOrList(property.Value, schemaDefinition))
                        .Select(property => property.Key).ToArray();

                    queryOptions.Select = new SelectStatement(string.Join(',', selectPropertyListAlias));
                }
            }
        }

        /// <summary>
        /// Relationships are searched first, matching the expand name against the ItemType of each
        /// relationship's type. After that the search falls back to a property of that name whose
        /// type is neither primitive nor a list, and returns that property's type.
        /// </summary>
        private static string GetExpandDataSource(string expandInnovatorType, TypeDefinition typeDefinition, SchemaDefinition schemaDefinition)
        {
            foreach (var relationship in typeDefinition.Relationships.Values)
            {
                if (schemaDefinition.Types[relationship.Type].ItemType == expandInnovatorType)
                {
                    return relationship.Type;
                }
            }

            if (typeDefinition.Properties.TryGetValue(expandInnovatorType, out var property)
                && !IsPropertyTypePrimitiveOrList(property, schemaDefinition))
            {
                return property.Type;
            }

            return null;
        }

        /// <summary>
        /// List-typed properties count as scalar values here, so they join primitive ones in the
        /// default select.
        /// </summary>
        private static bool IsPropertyTypePrimitiveOrList(PropertyDefinition propertyDefinition, SchemaDefinition schemaDefinition)
        {
            return InnovatorPropertyTypesConverter.IsPrimitive(propertyDefinition.Type)
                || schemaDefinition.Lists.ContainsKey(propertyDefinition.Type);
        }
    }
}
