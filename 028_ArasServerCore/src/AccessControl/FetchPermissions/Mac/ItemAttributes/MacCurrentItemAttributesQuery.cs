/*
 * Runs one SQL select per requested MAC-derived attribute for a set of item ids and reshapes the
 * rows into a map from item id to attribute name to a set of values. Ask checks the context and
 * returns an empty map when no attributes are requested. Otherwise it calls ExecuteQuery once per
 * attribute, each returning that attribute's values grouped by item. MergeResults then pivots
 * those per-attribute results into one dictionary keyed by item id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Aras.Server.Core.AccessControl.Mandatory.Extensions;
using Aras.Server.Core.DBClasses;

namespace Aras.Server.Core.AccessControl.FetchPermissions.Mac.ItemAttributes
{
    /// <summary>
    /// Provides methods for querying the current state of Item versions' MAC-derived attributes.
    /// </summary>
    
    internal class MacCurrentItemAttributesQuery : IQuery<MacCurrentItemAttributesQueryContext, IReadOnlyDictionary<string, IReadOnlyDictionary<string, object>>>
    {
        private readonly IDatabase _database;
        public MacCurrentItemAttributesQuery(IDatabase database)
        {
            _database = database;
        }
        /// <summary>
        /// Retrieves the array of values for each MAC-derived attribute in the provided set of effective Item versions.
        /// </summary>
        /// <returns>A dictionary of the values of each MAC-derived attribute for each Item.</returns>
        /// <exception cref="System.ArgumentNullException"></exception>
        public IReadOnlyDictionary<string, IReadOnlyDictionary<string, object>> Ask(MacCurrentItemAttributesQueryContext queryContext)
        {
            if (queryContext == null)
            {
                throw new ArgumentNullException(nameof(queryContext));
            }

            var macAttributes = queryContext.AttributesToCollect;

            // With no attributes requested, no database call is made and the result has no
            // entries, not even for the given item ids.
            if (!macAttributes.Any())
            {
                return new ReadOnlyDictionary<string, IReadOnlyDictionary<string, object>>(
                    new Dictionary<string, IReadOnlyDictionary<string, object>>());
            }

            // ToList runs every attribute query, one after another, before any merging starts.
            var itemAttributeValues = macAttributes
                .Select(d =>
                {
                    return ExecuteQuery(d.Key, d.Value, queryContext.ItemIdList);
                })
                .ToList();

            return MergeResults(itemAttributeValues, queryContext.ItemIdList);
        }
        /// <summary>
        /// Every id in itemsId gets an entry holding every attribute name, with an empty set where
        /// the query returned no rows for it. For example, ids A and B with attribute X (rows only
        /// for A) and Y (no rows) give A: {X: A's values, Y: empty} and B: {X: empty, Y: empty}.
        /// </summary>
        private static IReadOnlyDictionary<string, IReadOnlyDictionary<string, object>> MergeResults(IList<ItemAttributeValues> itemAttributeValues, IEnumerable<string> itemsId)
        {
            var mergedValues = new Dictionary<string, Dictionary<string, object>>();

            foreach (var itemId in itemsId)
            {
                foreach (var av in itemAttributeValues)
                {
                    // The sets built in ExecuteQuery are copied into new sets that use
                    // ItemAttributeHashSetComparer.
                    var currItemAttributeValues = av.ItemValuesCollection.ContainsKey(itemId) ?
                        av.ItemValuesCollection[itemId].ToHashSet(new ItemAttributeHashSetComparer()) :
                        new HashSet<object>();
                    if (mergedValues.TryGetValue(itemId, out var mergedValue))
                    {
                        mergedValue.Add(av.AttributeName, currItemAttributeValues);
                    }
                    else
                    {
                        mergedValues.Add(itemId, new Dictionary<string, object>
                        {
                            { av.AttributeName, currItemAttributeValues }
                        });
                    }
                }
            }

            // Copies into a new dictionary so each inner dictionary is exposed through the
            // read-only interface.
            return mergedValues.ToDictionary(x => x.Key, x => (IReadOnlyDictionary<string, object>)x.Value);
        }
        private ItemAttributeValues ExecuteQuery(string derivedAttributeName, MacDerivedAttributeInfo derivedAttributeInfo, IEnumerable<string> itemsId)
        {
            var itemValuesCollection = new Dictionary<string, ISet<object>>();

            var parameters = new InnovatorDBCommandParameterCollection
            {
                { "@itemIds", InnovatorDataType.String, string.Join(",", itemsId) }
            };
            
            foreach (var row in _database.InnDatabase.ExecuteSelectCommand(derivedAttributeInfo.Sql, parameters).Enumerate())
            {
                var itemId = (string)row["$itemId$"];

                // Reads the attribute's selected column and converts it to the attribute's
                // declared property type.
                var attributeValue = row.GetValueOfType(derivedAttributeInfo.SelectedProperty, derivedAttributeInfo.PropertyType);

                // Rows for the same item are added to one HashSet, so repeated values for an item
                // are kept once.
                if (itemValuesCollection.TryGetValue(itemId, out var valuesCollection))
                {
                    valuesCollection.Add(attributeValue);
                }
                else
                {
                    itemValuesCollection.Add(itemId, new HashSet<object>
                    {
                        attributeValue
                    });
                }
            }

            return new ItemAttributeValues(derivedAttributeName, itemValuesCollection);
        }

        /// <summary>
        /// Pairs one attribute name with its values grouped by item id, the unit that MergeResults
        /// combines.
        /// </summary>
        private readonly struct ItemAttributeValues
        {
            public string AttributeName { get; }
            
            /// <summary>
            /// Key - ItemId, Value - Collection of attribute values. List contains a corresponding value
            /// for each enumerated value of the enumerable source of the derived property. 
            /// </summary>
            public IDictionary<string, ISet<object>> ItemValuesCollection { get; }
            public ItemAttributeValues(string attributeName, IDictionary<string, ISet<object>> itemValuesCollection)
            {
                AttributeName = attributeName;
                ItemValuesCollection = itemValuesCollection;
            }
        }
    }
}
