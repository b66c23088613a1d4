/*
 * Sorts OData path segments into navigation to a collection or navigation to a single entity, for
 * both plain navigation segments and $ref link segments, by checking the segment kind and then its
 * EdmType. The collection tests also hand back the EdmCollectionType through an out parameter.
 * ItemTypeAllowedActionsProvider uses IsCollectionElement to decide whether default actions apply.
 */
using Microsoft.OData.Edm;
using Microsoft.OData.UriParser;

namespace Aras.Server.ConfigurableWebServices
{
    internal static class ODataPathSegmentValidationHelper
    {
        internal static bool IsCollectionElement(this ODataPathSegment pathSegment)
        {
            // This extension form is for callers that do not need the collection type.
            return IsCollectionElement(pathSegment, out _);
        }

        internal static bool IsCollectionElement(ODataPathSegment pathSegment, out EdmCollectionType collectionType)
        {
            // If the first test fails it sets collectionType to null, and the second test then
            // assigns it, so the out value reflects the last test that ran.
            return IsNavigationPropertyCollection(pathSegment, out collectionType) || IsNavigationPropertyLinkCollection(pathSegment, out collectionType);
        }

        internal static bool IsNavigationPropertyCollection(ODataPathSegment pathSegment, out EdmCollectionType collectionType)
        {
            if (pathSegment is not NavigationPropertySegment navigationPropertyLinkSegment)
            {
                collectionType = null;
                return false;
            }

            collectionType = navigationPropertyLinkSegment.EdmType as EdmCollectionType;
            return collectionType is not null;
        }

        internal static bool IsNavigationPropertyLinkCollection(ODataPathSegment pathSegment, out EdmCollectionType collectionType)
        {
            if (pathSegment is not NavigationPropertyLinkSegment navigationPropertyLink)
            {
                collectionType = null;
                return false;
            }

            collectionType = navigationPropertyLink.EdmType as EdmCollectionType;
            return collectionType is not null;
        }

        internal static bool IsNavigationPropertyItem(ODataPathSegment pathSegment)
        {
            return pathSegment is NavigationPropertySegment navigationProperty
                && navigationProperty.EdmType is EdmEntityType;
        }

        internal static bool IsNavigationPropertyLinkItem(ODataPathSegment pathSegment)
        {
            return pathSegment is NavigationPropertyLinkSegment navigationPropertyLink
                && navigationPropertyLink.EdmType is EdmEntityType;
        }
    }
}
