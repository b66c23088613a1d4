/*
 * Helpers that reshape a loaded schema definition. They find types by origin item type, and they
 * rebuild its dictionaries to match keys case-insensitively. They also sort each type's
 * collections into relationships and multi-value lists. Both reshaping methods change the given
 * instance and return it, so they can be chained.
 */
namespace Aras.Server.ConfigurableWebServices;

internal static class SchemaDefinitionExtensions
{
    /// <summary>
    /// Gets a collection of item types from schema definition by ItemType origin name.
    /// </summary>
    /// <param name="schemaDefinition"></param>
    /// <param name="originName"></param>
    /// <returns></returns>
    internal static IEnumerable<KeyValuePair<string, TypeDefinition>> GetTypesByOriginName(
        this SchemaDefinition schemaDefinition, string originName)
    {
        // ItemType is compared case-insensitively, so origin "part" matches ItemType "Part".
        // Matching is lazy and runs each time the result is enumerated.
        return schemaDefinition.Types.Where(typeDefinition =>
            string.Equals(typeDefinition.Value.ItemType, originName, StringComparison.OrdinalIgnoreCase));
    }

    internal static SchemaDefinition ToOrdinalIgnoreCase(this SchemaDefinition schemaDefinition)
    {
        // Each dictionary is replaced by a case-insensitive copy. If two keys differ only by case,
        // such as "Part" and "part", the copy throws ArgumentException.
        schemaDefinition.Types = new Dictionary<string, TypeDefinition>(schemaDefinition.Types, StringComparer.OrdinalIgnoreCase);

        // The loop walks the new dictionary, so each type's inner dictionaries are rebuilt in
        // place. A null inner dictionary makes its copy throw ArgumentNullException.
        foreach (var (_, type) in schemaDefinition.Types)
        {
            type.Properties = new Dictionary<string, PropertyDefinition>(type.Properties, StringComparer.OrdinalIgnoreCase);
            type.Collections = new Dictionary<string, CollectionDefinition>(type.Collections, StringComparer.OrdinalIgnoreCase);
            type.Relationships = new Dictionary<string, RelationshipDefinition>(type.Relationships, StringComparer.OrdinalIgnoreCase);
            type.MultiValueLists = new Dictionary<string, MultiValueListDefinition>(type.MultiValueLists, StringComparer.OrdinalIgnoreCase);
        }

        schemaDefinition.Lists = new Dictionary<string, ListDefinition>(schemaDefinition.Lists, StringComparer.OrdinalIgnoreCase);
        schemaDefinition.Methods = new Dictionary<string, MethodDefinition>(schemaDefinition.Methods, StringComparer.OrdinalIgnoreCase);

        return schemaDefinition;
    }

    /// <summary>
    /// Fill Types Collections, Relationships and MultivalueList transferring names of Collections to specific content type: Relationship - if type is custom, MutivalueList - if it is not custom
    /// </summary>
    /// <param name="schemaDefinition"></param>
    /// <returns></returns>
    internal static SchemaDefinition FillCollections(this SchemaDefinition schemaDefinition)
    {
        // A null Types is returned unchanged. Types with null values, null Collections or null
        // collection entries are skipped below.
        if (schemaDefinition.Types is null)
        {
            return schemaDefinition;
        }

        var typesCollections = schemaDefinition.Types.Where(type => type.Value is not null && type.Value.Collections is not null);
        foreach (var type in typesCollections)
        {
            var collections = type.Value.Collections.Where(collectionValue => collectionValue.Value is not null);
            foreach (var (name, collection) in collections)
            {
                // ContainsKey uses whatever comparer Types has, so it only ignores case if
                // ToOrdinalIgnoreCase ran first. For example, collection "parts" of type "Part"
                // becomes a relationship when Types holds "part"; otherwise it becomes a
                // multi-value list.
                if (schemaDefinition.Types.ContainsKey(collection.Type))
                {
                    // Dictionary.Add throws on an existing name, so calling FillCollections twice
                    // on the same definition throws ArgumentException.
                    type.Value.Relationships.Add(name, new RelationshipDefinition() { Type = collection.Type, Condition = collection.Condition });
                }
                else
                {
                    type.Value.MultiValueLists.Add(name, new MultiValueListDefinition() { Type = collection.Type });
                }
            }
        }
        return schemaDefinition;
    }
}
