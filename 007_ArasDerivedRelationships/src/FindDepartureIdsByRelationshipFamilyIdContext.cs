/*
 * Carries the relationship family id whose active departure ids the departure-id query looks up.
 */
namespace Aras.DerivedRelationships
{
  internal sealed class FindDepartureIdsByRelationshipFamilyIdContext
  {
    public string RelationshipFamilyId { get; }

    public FindDepartureIdsByRelationshipFamilyIdContext(string relationshipFamilyId)
    {
      RelationshipFamilyId = relationshipFamilyId;
    }
  }
}
