/*
 * Read-only description of one derived relationship: its id, its destination item type name and
 * that type's enforce-discovery flag. An internal constructor sets these once.
 */
namespace Aras.DerivedRelationships.Api
{
    public class DerivedRelationshipInfo
    {
        internal DerivedRelationshipInfo(string derivedRelationshipId, string destinationItemTypeName, bool destinationItemTypeEnforceDiscovery)
        {
            DerivedRelationshipId = derivedRelationshipId;
            DestinationItemTypeName = destinationItemTypeName;
            DestinationItemTypeEnforceDiscovery = destinationItemTypeEnforceDiscovery;
        }

        public string DerivedRelationshipId { get; }
        public string DestinationItemTypeName { get; }
        public bool DestinationItemTypeEnforceDiscovery { get; }
    }
}
