/*
 * Two event points, before and after relationships are persisted.
 */
namespace Aras.DerivedRelationships.DataModel
{
    internal enum RelationshipFamilyEventType
    {
        OnBeforePersistRelationships = 0,
        OnAfterPersistRelationships,
    }
}
