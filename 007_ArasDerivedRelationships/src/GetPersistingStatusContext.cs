/*
 * Carries the ID of the relationship family whose persisting status is requested.
 */
namespace Aras.DerivedRelationships;

internal class GetPersistingStatusContext
{
	public string RelationshipFamilyId { get; }

	public GetPersistingStatusContext(string relationshipFamilyId)
	{
		RelationshipFamilyId = relationshipFamilyId;
	}
}
