/*
 * Contract for supplying the relationship family list held by a cache.
 */
namespace Aras.DerivedRelationships.Cache
{
    internal interface ICacheRelationshipFamily
    {
        RelationshipFamilyList GetRelationshipFamilyList();
    }
}
