/*
 * Works out the allowed action names for the item type that the last segment of an OData request
 * path addresses, reading them from SchemaDefinition.Types by EDM type name or entity set
 * identifier. GetAllowedActionsList switches on the kind of the last segment and decides which
 * earlier segment names the item type. When the path picks one member of a collection reached
 * through navigation, get and getlist are appended to the configured actions. Any other segment
 * kind yields null.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.OData.Edm;
using Microsoft.OData.UriParser;

namespace Aras.Server.ConfigurableWebServices
{
    internal static class ItemTypeAllowedActionsProvider
    {
        internal static IList<string> GetAllowedActionsList(ODataPath odataPath, SchemaDefinition schemaDefinition)
        {
            // Example: for People(1)/Name the last segment is a PropertySegment and the one before
            // it is a KeySegment, so the type name comes from People, the segment before the key.
            switch (odataPath.Last())
            {
                case NavigationPropertySegment:
                    return GetActionsWhenLastSegmentIsNavigationProperty(odataPath.Last(), schemaDefinition);
                case EntitySetSegment:
                    return GetActionsForEntitySetSegment(odataPath.Last() as EntitySetSegment, schemaDefinition);
                case KeySegment:
                    // A key segment carries no type name of its own, so the segment it keys (an
                    // entity set or a navigation) decides which type is used.
                    return GetActionsWhenLastSegmentIsKey(odataPath.SecondLast(), schemaDefinition);
                case PropertySegment:
                    return GetActionsWhenLastSegmentIsProperty(odataPath.ThirdLast(), odataPath.SecondLast(), schemaDefinition);
                case NavigationPropertyLinkSegment:
                    return GetActionsWhenLastSegmentIsNavigationPropertyLink(odataPath.SecondLast(),
                        odataPath.Last(), schemaDefinition);
                case ValueSegment:
                    // For Entity(key)/Prop/$value, the ThirdLast segment is taken as the entity
                    // that owns the property.
                    return GetActionsWhenLastSegmentIsValue(odataPath.ThirdLast(), schemaDefinition);
                default:
                    return null;
            }
        }

        private static IList<string> GetActionsWhenLastSegmentIsKey(ODataPathSegment secondLastSegment, SchemaDefinition schemaDefinition)
        {
            // A key after a collection navigation selects one related item, so the default read
            // actions are added. A key after an entity set returns the configured list unchanged.
            return secondLastSegment is NavigationPropertySegment
                ? AddDefaultActions(schemaDefinition.Types[GetItemTypeAliasNameFromPathSegment(secondLastSegment)].Actions?.ToList())
                : GetActionsForEntitySetSegment(secondLastSegment as EntitySetSegment, schemaDefinition);
        }

        private static IList<string> GetActionsWhenLastSegmentIsNavigationProperty(ODataPathSegment lastSegment, SchemaDefinition schemaDefinition)
        {
            var isCollectionElement = ODataPathSegmentValidationHelper.IsCollectionElement(lastSegment);
            var edmType = isCollectionElement
                ? (lastSegment.EdmType as EdmCollectionType).ElementType.Definition as EdmEntityType
                : lastSegment.EdmType as EdmEntityType;
            var actions = schemaDefinition.Types[edmType.Name].Actions;
            // Only collection-valued navigation gets the defaults. A single-valued navigation
            // returns the schema's list as it is, which may be null.
            return isCollectionElement ? AddDefaultActions(actions) : actions;
        }

        private static IList<string> GetActionsWhenLastSegmentIsNavigationPropertyLink(ODataPathSegment secondLastSegment, ODataPathSegment lastSegment, SchemaDefinition schemaDefinition)
        {
            // A collection-valued $ref link uses the actions of the owning type in the second-last
            // segment. A single-valued link uses the target type's own actions.
            return ODataPathSegmentValidationHelper.IsCollectionElement(lastSegment)
                ? schemaDefinition.Types[GetItemTypeAliasNameFromPathSegment(secondLastSegment)].Actions
                : schemaDefinition.Types[GetItemTypeAliasNameFromPathSegment(lastSegment)].Actions;
        }

        private static IList<string> GetActionsWhenLastSegmentIsValue(ODataPathSegment thirdLastSegment, SchemaDefinition schemaDefinition)
        {
            var edmType = thirdLastSegment.EdmType as EdmEntityType;
            return schemaDefinition.Types[edmType.Name].Actions;
        }

        private static IList<string> GetActionsWhenLastSegmentIsProperty(ODataPathSegment thirdLastSegment, ODataPathSegment secondLastSegment, SchemaDefinition schemaDefinition)
        {
            return schemaDefinition.Types[secondLastSegment is KeySegment
                ? GetItemTypeAliasNameFromPathSegment(thirdLastSegment)
                : GetItemTypeAliasNameFromPathSegment(secondLastSegment)].Actions;
        }

        internal static IList<string> GetActionsForEntitySetSegment(EntitySetSegment entitySetSegment, SchemaDefinition schemaDefinition)
        {
            // The set's Identifier is used directly as the key into Types.
            schemaDefinition.Types.TryGetValue(entitySetSegment.Identifier, out var typeDefinition);
            return typeDefinition.Actions;
        }

        internal static string GetItemTypeAliasNameFromPathSegment(ODataPathSegment pathSegment)
        {
            switch (pathSegment.EdmType)
            {
                case EdmEntityType entityType:
                    return entityType.Name;
                // A collection of entities yields its element type's name, so Collection(NS.Part)
                // gives Part. A collection of anything else throws, and so does any other
                // non-entity type.
                case EdmCollectionType { ElementType.Definition: EdmEntityType elementType }:
                    return elementType.Name;
                case EdmCollectionType collectionType:
                    throw new System.NotSupportedException("Cannot extract item type alias name from OData path segment that is EdmCollectionType. " +
                                                           $"The ElementType Definition: {collectionType.ElementType.Definition.FullTypeName()}.");
                default:
                    throw new System.NotSupportedException("Cannot extract item type alias name from OData path segment that EdmType is " +
                                                           $"{pathSegment.EdmType.FullTypeName()}.");
            }
        }

        private static IList<string> AddDefaultActions(IList<string> actions)
        {
            // ToList copies the input, so the schema's own action list is not changed. A null
            // input becomes an empty list, so the result always holds at least get and getlist.
            actions = actions?.ToList() ?? new List<string>();

            // List Contains uses case-sensitive string equality, so an existing "Get" would not
            // stop "get" from being added.
            if (!actions.Contains("get"))
            {
                actions.Add("get");
            }

            if (!actions.Contains("getlist"))
            {
                actions.Add("getlist");
            }

            return actions;
        }
    }
}
